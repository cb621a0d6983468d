/*
 * Exposes a COM-visible bridge that page JavaScript calls into, routing requests by name to
 * handler objects through reflection and answering with JSON strings. callHandler and
 * callBaseDataHandler look up a public method by name, deserialize a JSON array into positional
 * arguments, coerce them with ConvertParams, invoke the method and wrap the outcome in a
 * HandleResult whose Message carries any exception text. callMethod instead instantiates a named
 * handler type and calls its IMethodHandler entry point. The remaining members forward to shared
 * singletons for messages, user state, base-data refresh, uploads and direct SQL execution.
 * Several of them queue work on the thread pool and report back by loading javascript: URLs into
 * tabs.
 */
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;
using Com.Dalvedex.Handlers;
using Com.Dalvedex.Print;
using Com.Dalvedex.Windows;
using Com.Dalvedex.Windows.FrameWork.Service;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace Com.Dalvedex.Service
{
	[ClassInterface(ClassInterfaceType.AutoDual)]
	[ComVisible(true)]
	public partial class JavaScriptInterop
	{
		#region 单例模式
		/// <summary>
		/// Created lazily on the first Instance read; the setter can replace it with any instance,
		/// including a derived one, since several members are virtual.
		/// </summary>
		private static JavaScriptInterop _instance;
		private Dictionary<string, object> copiedList;

		/// <summary>
		/// 实例化类
		/// </summary>
		public static JavaScriptInterop Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new JavaScriptInterop();
				}
				return JavaScriptInterop._instance;
			}
			set
			{
				_instance = value;
			}
		}
		#endregion

		/// <summary>
		/// 登录状态改变
		/// </summary>
		public static event LoginStateChanged LoginChangedEvent;

		/// <summary>
		/// JS主页面调用C#接口
		/// </summary>
		/// <param name="methodName">方法名</param>
		/// <param name="jsonData">json字符串</param>
		/// <returns>返回JSON字符串</returns>
		public object callInterface(string methodName, string jsonData)
		{
			// Stays null when jsonData is null or empty, in which case no method is invoked at
			// all.
			object result = null;
			if (!string.IsNullOrEmpty(jsonData))
			{
				// The JSON must be an array whose elements map positionally onto the method's
				// parameters, e.g. "[1,\"a\"]" gives two arguments; unlike callHandler, the values
				// skip ConvertParams and reach Invoke exactly as the deserializer produced them.
				object[] parameterVals = JsonTool.Deserialize<object[]>(jsonData);

				Type objType = GetType();
				// Looks only at public members of the runtime type; an overloaded name makes
				// GetMethod throw AmbiguousMatchException.
				MethodInfo method = objType.GetMethod(methodName);
				ParameterInfo[] paramDefines = method.GetParameters();

				object returnval = method.Invoke(this, parameterVals);
				// Invoke returns null for void methods, so in practice a void method yields null
				// and any other method yields its return value.
				if (!(method.ReturnType.Equals(typeof(void)) && Equals(returnval, null)))
				{
					result = returnval;
				}
			}

			return result;
		}

		public string callMethod(string className, string jsonData)
		{
			// Created up front so the catch block can still fill Message and a response is
			// serialized either way.
			Com.Dalvedex.Common.HandleResult result = new Com.Dalvedex.Common.HandleResult();

			try
			{
				//实现 IMethodHandler 接口
				var paramVals = new object[] { };
				if (!string.IsNullOrEmpty(jsonData))
				{
					paramVals = JsonTool.Deserialize<object[]>(jsonData);
				}

				// The class name is resolved inside the Handlers namespace; a type that does not
				// implement IMethodHandler makes the as-cast yield null, and the resulting
				// exception is reported through the catch below.
				result = (Activator.CreateInstance(Type.GetType("Com.Dalvedex.Handlers." + className)) as IMethodHandler).MethodInvoke(paramVals);

			}
			catch (Exception ex)
			{
				// Errors go back to the page as Message text instead of propagating into the
				// script engine.
				result.Message = ex.Message;
				Common.Log.WriteLog("JavaScriptInterop callMethod():\r\njsonData:" + jsonData + "\r\n" + ex.ToString());
			}

			return JsonTool.Serialize(result);
		}

		public string callHandler(string className, string methodName, string jsonData)
		{
			// The body runs on a pool thread, but Wait below blocks the calling thread until it
			// finishes, so the call is still synchronous for the page.
			Task<string> task = Task.Factory.StartNew(() =>
			{
				Com.Dalvedex.Common.HandleResult result = new Com.Dalvedex.Common.HandleResult();

				try
				{
					object handler = null;
					// Known handler names are matched case-insensitively and resolved to their
					// shared singletons, so handler state survives between calls; any other name
					// gets a fresh instance per call.
					if (string.Equals(className, "BaseDataHandler", StringComparison.CurrentCultureIgnoreCase))
					{
						handler = BaseDataHandler.Instance;
					}
					else if (string.Equals(className, "BusinessHandler", StringComparison.CurrentCultureIgnoreCase))
					{
						handler = BusinessHandler.Instance;
					}
					else if (string.Equals(className, "OperationHandler", StringComparison.CurrentCultureIgnoreCase))
					{
						handler = OperationHandler.Instance;
					}
					else if (string.Equals(className, "LoginHandler", StringComparison.CurrentCultureIgnoreCase))
					{
						handler = LoginHandler.Instance;
					}
					else if (string.Equals(className, "PayHandler", StringComparison.CurrentCultureIgnoreCase))
					{
						handler = PayHandler.Instance;
					}
					else if (string.Equals(className, "CanBieHandler", StringComparison.CurrentCultureIgnoreCase))
					{
						handler = CanBieHandler.Instance;
					}
					else if (string.Equals(className, "SelfWeightHandler", StringComparison.CurrentCultureIgnoreCase))
					{
						handler = SelfWeightHandler.Instance;
					}
					else if (string.Equals(className, "SFAiHandler", StringComparison.CurrentCultureIgnoreCase))
					{
						handler = SFAiHandler.Instance;
					}
					else
					{
						// This lookup is case-sensitive, unlike the named branches above.
						handler = System.Activator.CreateInstance(Type.GetType("Com.Dalvedex.Handlers." + className));
					}

					//控制器访问参数
					Type objType = handler.GetType();
					// An unknown method name gives a null MethodInfo, so GetParameters throws and
					// the error is reported through the catch block.
					MethodInfo method = objType.GetMethod(methodName);
					ParameterInfo[] paramDefines = method.GetParameters();

					// Parameterless methods are invoked with no arguments and jsonData is ignored.
					if (Equals(paramDefines, null) || paramDefines.Length == 0)
					{
						object returnval = method.Invoke(handler, null);
						result.ResultCode = 0;
						// A returned HandleResult replaces the envelope entirely, including its
						// own ResultCode; any other non-null value goes into Data with ResultCode
						// 0, and void or null results give Data "".
						if (!(method.ReturnType.Equals(typeof(void)) || Equals(returnval, null)))
						{
							//HandleResult 类型，或其他对象
							Com.Dalvedex.Common.HandleResult handleResult = returnval as Com.Dalvedex.Common.HandleResult;

							if (!Equals(null, handleResult))
							{
								result = handleResult;
							}
							else
							{
								result.Data = returnval;
							}
						}
						else
						{
							//无返回值
							result.Data = "";
						}
					}
					else
					{
						object[] parameterVals = null;
						if (!string.IsNullOrEmpty(jsonData))
						{
							parameterVals = JsonTool.Deserialize<object[]>(jsonData);
						}

						//解析类型
						parameterVals = this.ConvertParams(paramDefines, parameterVals);

						if (Equals(null, parameterVals) || parameterVals.Count() <= 0)
						{
							result.Message = "输入参数错误";
						}

						object returnval = method.Invoke(handler, parameterVals);
						// ResultCode is set to 0 only after Invoke returns; on an exception the
						// envelope keeps its default code.
						result.ResultCode = 0;
						if (!(method.ReturnType.Equals(typeof(void)) || Equals(returnval, null)))
						{
							//HandleResult 类型，或其他对象
							Com.Dalvedex.Common.HandleResult handleResult = returnval as Com.Dalvedex.Common.HandleResult;

							if (!Equals(null, handleResult))
							{
								result = handleResult;
							}
							else
							{
								result.Data = returnval;
							}
						}
						else
						{
							//无返回值
							result.Data = "";
						}
					}
				}
				catch (Exception ex)
				{
					// The page receives only the message, while the log keeps the method name, the
					// raw JSON and the full stack trace.
					result.Message = ex.Message;
					Common.Log.WriteLog("JavaScriptInterop callHandler():\r\nmethodName:" + methodName + " params:" + jsonData + "\r\n" + ex.ToString());
				}

				// Millisecond timestamps before and after serialization show in the log how long
				// large results take to serialize.
				Common.Log.WriteLog(className + "." + methodName + "Serialize Begin===" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff"));
				string strRes = "";
				// GetBaseDishObject alone goes through System.Text.Json; every other method uses
				// JsonTool.SerializeNew, so serializer settings changed on one path do not affect
				// the other.
				if (methodName.Equals("GetBaseDishObject"))
				{
					strRes = System.Text.Json.JsonSerializer.Serialize(result);
				}
				else
				{
					strRes = JsonTool.SerializeNew(result);
				}
				Common.Log.WriteLog(className + "." + methodName + "Serialize End===" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff"));

				return strRes;
			});
			// Anything thrown outside the body's try, such as during logging or serialization,
			// surfaces here wrapped in an AggregateException.
			task.Wait();
			return task.Result;
		}

		/// <summary>
		/// 类型转换
		/// </summary>
		/// <param name="paramDefines"></param>
		/// <param name="parameterVals"></param>
		private object[] ConvertParams(ParameterInfo[] paramDefines, object[] parameterVals)
		{
			// Walks the declared parameters and converts the matching values in place; values
			// beyond the declared count are left untouched and the same array is returned.
			for (int i = 0; i < paramDefines.Length; i++)
			{
				Type paramType = paramDefines[i].ParameterType;
				object param = parameterVals[i];

				// Null values are kept as null whatever the parameter type.
				if (!object.Equals(null, param))
				{
					// Only six exact types are converted, e.g. a JSON 5 read as Int64 becomes
					// Int32 5, and 2.5 becomes 2 because Convert.ToInt32 rounds half to even;
					// nullable, string and object parameters pass through unchanged.
					if (paramType.Equals(Type.GetType("System.Int32", true, true)))
					{
						param = Convert.ToInt32(param);
					}
					else if (paramType.Equals(Type.GetType("System.Decimal", true, true)))
					{
						param = Convert.ToDecimal(param);
					}
					else if (paramType.Equals(Type.GetType("System.Double", true, true)))
					{
						param = Convert.ToDouble(param);
					}
					else if (paramType.Equals(Type.GetType("System.Single", true, true)))
					{
						param = Convert.ToSingle(param);
					}
					else if (paramType.Equals(Type.GetType("System.Boolean", true, true)))
					{
						param = Convert.ToBoolean(param);
					}
					else if (paramType.Equals(Type.GetType("System.DateTime", true, true)))
					{
						// String values are parsed using the current culture's date format.
						param = Convert.ToDateTime(param);
					}

					parameterVals[i] = param;
				}
			}

			return parameterVals;
		}

		/// <summary>
		/// [JS 调用] 调用本地数据库 方法
		/// </summary>
		/// <param name="methodName"></param>
		/// <param name="jsonData"></param>
		/// <returns></returns>
		public string callBaseDataHandler(string methodName, string jsonData)
		{
			// Works like callHandler but always uses the BaseDataHandler singleton, runs on the
			// caller's thread and places any return value, even a HandleResult, into Data.
			Com.Dalvedex.Common.HandleResult result = new Com.Dalvedex.Common.HandleResult();
			try
			{
				BaseDataHandler handler = BaseDataHandler.Instance;
				//控制器访问参数
				Type objType = handler.GetType();
				MethodInfo method = objType.GetMethod(methodName);
				ParameterInfo[] paramDefines = method.GetParameters();

				if (Equals(paramDefines, null) || paramDefines.Length == 0)
				{
					object returnval = method.Invoke(handler, null);
					result.ResultCode = 0;
					if (!(method.ReturnType.Equals(typeof(void)) || Equals(returnval, null)))
					{
						//直接返回结果
						result.Data = returnval;
					}
					else
					{
						//无返回值
						result.Data = "";
					}
				}
				else
				{
					object[] parameterVals = null;
					if (!string.IsNullOrEmpty(jsonData))
					{
						parameterVals = JsonTool.Deserialize<object[]>(jsonData);
						// Conversion runs only when JSON is present; an empty jsonData leaves the
						// array null, and Invoke on a method with parameters then throws, which
						// the catch block reports.
						parameterVals = this.ConvertParams(paramDefines, parameterVals);
					}

					if (Equals(null, parameterVals) || parameterVals.Count() <= 0)
					{
						result.Message = "输入参数错误";
					}

					object returnval = method.Invoke(handler, parameterVals);
					result.ResultCode = 0;
					if (!(method.ReturnType.Equals(typeof(void)) || Equals(returnval, null)))
					{
						//直接返回结果
						result.Data = returnval;
					}
					else
					{
						//无返回值
						result.Data = "";
					}
				}
			}
			catch (System.Exception ex)
			{
				result.Message = ex.Message;
				Common.Log.WriteLog("JavaScriptInterop callBaseDataHandler():\r\nmethodName:" + methodName + " params:" + jsonData + "\r\n" + ex.ToString());
			}

			// Serialized with JsonTool.Serialize, not the SerializeNew call used by callHandler.
			return JsonTool.Serialize(result);
		}

		public static object getLockedObject()
		{
			// Hands out the class's static lock object so other code can synchronize on the same
			// monitor.
			return lockObj;
		}

		/// <summary>
		/// JS主页面调用C#接口 提示信息
		/// </summary>
		/// <param name="msg">jsonStr 信息</param>
		/// <returns></returns>
		public void showMsg(dynamic msg)
		{
			DesktopInterop.ShowMessage(msg);
		}

		public void showErrorMsg(dynamic msg)
		{
			// msg is dynamic, so binding to the string parameter happens at run time and a
			// non-string value fails there.
			showMessageBox(msg, "错误");
		}

		public void showMessageBox(string msg, string title)
		{
			DesktopInterop.ShowMessageBox(msg, title);
		}

		public virtual void setCurrentUser(dynamic userCookie)
		{
			UserManager.CurrentUserCookie = userCookie;
		}

		public string getCurrentUser()
		{
			// Strips the cookie-name prefix, removing every occurrence; a null stored cookie makes
			// Replace throw.
			return UserManager.CurrentUserCookie.Replace("EasyTimeStudio_CurrentUser=", "");
		}

		#region JS调用

		/// <summary>
		/// js调用 获取guid
		/// </summary>
		/// <returns></returns>
		public string getGuid()
		{
			// Format "N" gives 32 hex digits with no hyphens.
			return Guid.NewGuid().ToString("N");
		}

		/// <summary>
		/// 登录
		/// </summary>
		/// <param name="userid">用户ID</param>
		/// <param name="pwd">密码</param>
		/// <returns>登录结果</returns>
		public bool login(string userid, string pwd)
		{
			return Com.Dalvedex.Business.QianTai.Login(userid, pwd);
		}

		protected void CheckUsedManager_TimeToFinishedEvent(object sender, EventArgs e)
		{
			// Asks the main tab's page to run its autoLogOut script function.
			loadUrlSpecialType(E_TAB_TYPE.MAIN, "javascript:autoLogOut()");
		}

		#region 智能营销接口
		public string getAgentUrl()
		{
			// A case-insensitive "test" or "demo" anywhere in the server URL selects the first
			// agent address; any other URL selects the second.
			if (Settings.ServerUrl.ToLower().Contains("test") || Settings.ServerUrl.ToLower().Contains("demo"))
			{
				return "http://agenttest.example/";
			}

			return "http://agent.example/";
		}

		public void setAgentModules(string value)
		{
			// A null value is ignored so the stored setting is kept.
			if (!Equals(null, value))
			{
				Settings.SetLocalParam("RelateModules", value);
			}
		}

		public string getAgentModules()
		{
			// "-1" comes back when nothing has been stored yet.
			return Settings.GetLocalParamValue("RelateModules", "-1");
		}

		#endregion

		/// <summary>
		/// Does nothing here; derived classes can override it.
		/// </summary>
		public virtual void intLoginInfoInterface(string info)
		{

		}
		protected virtual void setLoginInfoInterface(string jsonUser)
		{

		}

		/// <summary>
		/// 补打机制客户端数据
		/// </summary>
		/// <param name="hisRecordID"></param>
		public void supplementPrinterData(string hisRecordID)
		{
			string strMsg = "";
			// The detail message from the printer is discarded and the user sees a fixed failure
			// text.
			if (!Printer.SupplementPrinterData(hisRecordID, out strMsg))
			{
				showErrorMsg("补打不成功！");
			}
		}
		/// <summary>
		/// 注销 区分注销页面为触屏
		/// </summary>
		public void logOutForTouchScreen(string userUID)
		{
			// The user is logged out first; the auto-logout checker is stopped only when runmode
			// is "2" and IfAutoLogout is "1", and the UDP tool is stopped in every case.
			UserManager.LogOut();
			//自动登出_超时强制登出
			if (Settings.GetLocalSetting<string>("runmode", "") == "2" && Settings.GetSystemConfig("IfAutoLogout", "0") == "1")
			{
				CheckUsedManager.GetInstance().Stop();
			}
			UDPTool.Instance.Stop();
		}
		/// <summary>
		/// 换班
		/// </summary>
		/// <param name="userid"></param>
		public void jiaoZhangSuccess(string userid)
		{
		}
		/// <summary>
		/// [JS 调用] 重新更新本地基础数据
		/// </summary>
		/// <returns></returns>
		public bool updateBaseData(string cookie)
		{
			// Blocks the caller until UpdateAll completes and returns its success flag.
			Task<bool> task = Task.Factory.StartNew(() =>
			{
				bool result = false;
				result = Business.UpdateBaseData.UpdateAll();
				return result;
			});
			task.Wait();
			return task.Result;
		}

		public void updateBaseDataAsync(string cookie)
		{
			// Returns at once; when the update finishes, both tabs are told the outcome as 1 or 0,
			// e.g. success loads finishUpdateBaseDataWhenLogin(1) into the main tab.
			System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(delegate (object o)
			{
				bool result = false;
				result = Business.UpdateBaseData.UpdateAll();
				DesktopInterop.LoadUrlSpecialType(E_TAB_TYPE.MAIN, "javascript:finishUpdateBaseDataWhenLogin(" + (result == true ? 1 : 0).ToString() + ")");
				DesktopInterop.LoadUrlSpecialType(E_TAB_TYPE.LOCATION, "javascript:finishUpdateBaseData(" + (result == true ? 1 : 0).ToString() + ")");
			}));
		}
		/// <summary>
		/// [JS 调用] 更新本地权限数据
		/// </summary>
		/// <returns></returns>
		public bool updateRightData(string cookie)
		{
			Task<bool> task = Task.Factory.StartNew(() =>
			{
				bool result = false;
				result = Business.UpdateBaseData.UpdateRightData();
				return result;
			});
			task.Wait();
			return task.Result;
		}
		/// <summary>
		/// [JS 调用] 上传本地数据 到服务器
		/// </summary>
		/// <returns></returns>
		public void uploadBusinessData(string banCiID)
		{
			// The state is reset synchronously before the upload is queued, so getJiaoZhangState
			// polled right afterwards already reflects the new run.
			Business.UploadClass.InitJZState();
			ThreadPool.QueueUserWorkItem(new WaitCallback(delegate (object o)
			{
				UploadBusiness(banCiID);
			}));
		}

		protected void UploadBusiness(string banCiID)
		{
			// A null or empty ID calls the UploadData overload that takes no ID.
			if (!string.IsNullOrEmpty(banCiID))
			{
				new Business.UploadClass().UploadData(banCiID.ToString(), true);
			}
			else
			{
				new Business.UploadClass().UploadData(true);
			}
		}

		public int getJiaoZhangState()
		{
			// The enum is cast to int so script receives a plain number.
			return (int)Business.UploadClass.jzState;
		}
		public void loadUrl(string url)
		{
			DesktopInterop.LoadUrl(url);
		}

		public void loadUrlSpecialType(Common.E_TAB_TYPE type, string url)
		{
			DesktopInterop.LoadUrlSpecialType(type, url);
		}
		#region 估清
		/// <summary>
		/// [JS 调用] 上传本地估清数据到服务器
		/// </summary>
		/// <returns></returns>
		public void uploadGuQing()
		{
			ThreadPool.QueueUserWorkItem(new WaitCallback(delegate (object o)
			{
				// An empty string is passed here, whereas handleDeletedGuQing passes the deleted
				// dish IDs.
				new Business.UploadClass().UploadGuQingData("");
			}));
		}

		public void handleDeletedGuQing(string deletedDishIDs)
		{
			ThreadPool.QueueUserWorkItem(new WaitCallback(delegate (object o)
			{
				new Business.UploadClass().UploadGuQingData(deletedDishIDs);
			}));
		}
		#endregion

		#region 预约
		public void uploadPreorder(string preorderID)
		{
			ThreadPool.QueueUserWorkItem(new WaitCallback(delegate (object o)
			{
				new Business.UploadClass().UploadPreorder(preorderID);
			}));
		}
		#endregion

		#endregion

		/// <summary>
		/// [JS 调用] 获取连接
		/// </summary>
		/// <returns></returns>
		public IDbConnection GetConnection()
		{
			// Passes through the connection from the shared DataManager.
			return DataManager.Instance.GetConnection();
		}

		/// <summary>
		/// 创建DataAdapter
		/// </summary>
		/// <param name="cmd"></param>
		/// <returns></returns>
		public IDataAdapter CreateDataAdapter(IDbCommand cmd)
		{
			return DataManager.Instance.CreateDataAdapter(cmd);
		}

		/// <summary>
		/// [JS 调用] 执行sql语句
		/// </summary>
		/// <param name="strSql">待执行SQL</param>
		public bool executeSpecial(IDbCommand cmd, string strSql)
		{
			// Runs the SQL on the supplied command and returns DataManager's success flag.
			return DataManager.Instance.ExecuteNonQuery(cmd,strSql);
		}

		/// <summary>
		/// [JS 调用] 执行sql语句
		/// </summary>
		/// <param name="strSql">待执行SQL</param>
		public int executeWithRowNumber(string strSql)
		{
			// Returns the affected row count reported by DataManager.
			return DataManager.Instance.ExecuteNonQueryWithInfluenceNumber(strSql);
		}

		public bool executeBatch(dynamic strSqls)
		{
			if (strSqls is Newtonsoft.Json.Linq.JArray)
			{
				// A JArray from script is converted to a plain object[] by a JSON round trip;
				// because strSqls is dynamic, the ExecuteBatch overload is chosen at run time from
				// the resulting type.
				strSqls = JsonTool.Deserialize<object[]>(JsonTool.Serialize(strSqls));
			}
			bool result = DataManager.Instance.ExecuteBatch(strSqls);
			return result;
		}

		public int executeBatchWithInfluenceNumber(dynamic strSqls)
		{
			if (strSqls is Newtonsoft.Json.Linq.JArray)
			{
				// Same JArray conversion as executeBatch, here returning the total affected row
				// count.
				strSqls = JsonTool.Deserialize<object[]>(JsonTool.Serialize(strSqls));
			}
			int result = DataManager.Instance.ExecuteBatchWithInfluenceNumber(strSqls);
			return result;
		}

		public bool execute(string strSql)
		{
			// Runs a single statement and returns DataManager's success flag.
			return DataManager.Instance.ExecuteNonQuery(strSql);
		}
	}
}
