/*
 * Carries a method name, a target selector and an argument list that round-trip through JSON, then
 * calls that public method by reflection and returns its result as text. ToObj rebuilds an
 * instance from JSON, and InvokeMethod resolves the method on one of two interface types and runs
 * it. Any failure is logged and reported as an empty string rather than thrown.
 */
using Com.Dalvedex.Common;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Com.Dalvedex.Service
{
	/// <summary>
	/// 执行类库中的方法
	/// </summary>
	public class InvokeObj
	{
		#region 构造
		public InvokeObj()
		{
			// Created here so AddParam, RemoveParam, ClearParams and the Count check in
			// InvokeMethod work on a fresh instance without a null test.
			sendParams = new List<object>();
		}
		#endregion

		#region Property
		/// <summary>
		/// 方法名称
		/// </summary>
		public string methodName { get; set; }

		/// <summary>
		/// 方法类型:0.Flow;1.Mobile
		/// </summary>
		public int invokeType;

		/// <summary>
		/// 方法参数列表
		/// </summary>
		public List<object> sendParams;
		#endregion

		#region 方法
		/// <summary>
		/// 添加参数
		/// </summary>
		/// <param name="param"></param>
		public void AddParam(object param)
		{
			sendParams.Add(param);
		}
		/// <summary>
		/// 移除参数
		/// </summary>
		/// <param name="param"></param>
		public void RemoveParam(object param)
		{
			sendParams.Remove(param);
		}
		/// <summary>
		/// 清空参数
		/// </summary>
		public void ClearParams()
		{
			sendParams.Clear();
		}
		/// <summary>
		/// 返回JSON
		/// </summary>
		/// <returns></returns>
		public string ToJSON()
		{
			return JsonTool.Serialize(this);
		}
		/// <summary>
		/// 将JSON转换为InvokeObj对象
		/// </summary>
		/// <param name="json"></param>
		/// <returns></returns>
		public static InvokeObj ToObj(string json)
		{
			return JsonTool.Deserialize<InvokeObj>(json);
		}
		/// <summary>
		/// 调用对象的方法
		/// </summary>
		/// <returns></returns>
		public string InvokeMethod()
		{
			if (string.IsNullOrEmpty(this.methodName))
			{
				return "";
			}
			try
			{
				string typeString = "";
				// 0 selects FlowInterface and 1 selects MobileInterface; any other value leaves
				// the name empty, so the lookup below cannot succeed and the catch returns an
				// empty string.
				if (invokeType == 0)
				{
					typeString = "Com.Dalvedex.Service.Interface.FlowInterface";
				}
				else if (invokeType == 1)
				{
					typeString = "Com.Dalvedex.Service.Interface.MobileInterface";
				}

				// The third argument makes the type-name match case-insensitive; GetMethod finds a
				// public method by name and throws if the name is overloaded, which also lands in
				// the catch.
				MethodInfo methodInfo = Type.GetType(typeString, false, true).GetMethod(this.methodName);
				// The call is made on the FlowInterface singleton, whichever type supplied the
				// method.
				Com.Dalvedex.Service.Interface.FlowInterface winFlow = Com.Dalvedex.Service.Interface.FlowInterface.Instance;
				object returnResult = "";

				// Arguments are passed by position, so their count and runtime types as
				// deserialized from JSON must match the target's parameters.
				if (this.sendParams.Count <= 0)
				{
					returnResult = methodInfo.Invoke(winFlow, null);
				}
				else
				{
					returnResult = methodInfo.Invoke(winFlow, this.sendParams.ToArray());
				}
				return returnResult.ToString();
			}
			catch (Exception ex)
			{
				Common.Log.WriteLog("InvokeObj InvokeMethod():\r\n" + ex.ToString());
				return "";
			}
		}
		#endregion
	}
}
