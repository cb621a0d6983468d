using Com.Dalvedex.Common;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;

namespace Conm.Dalvedex.Service
{
    public class WinRemote
    {
        public static void ProcessRequest(HttpListenerContext context, Object invokedInstance)
        {
            string methodName = context.Request.QueryString["methodName"];
            HandleResult result = new HandleResult();
            string strResult = "";

            if (!string.IsNullOrEmpty(methodName))
            {
                string strMethod = context.Request.HttpMethod;
                if (!string.Equals("get", strMethod, StringComparison.CurrentCultureIgnoreCase))
                {
                    if (string.Equals("post", strMethod, StringComparison.CurrentCultureIgnoreCase))
                    {
                        Stream stream = context.Request.InputStream;
                        StreamReader reader = new StreamReader(stream);
                        string param = reader.ReadToEnd();
                        reader.Close();
                        stream.Close();
                        MethodInfo method = invokedInstance.GetType().GetMethod(methodName);
                        ParameterInfo[] pformation = Equals(method, null) ? null : method.GetParameters();
                        Object obj = null;
                        if (Equals(method, null))
                        {
                            result = new HandleResult() { ResultCode = 1, Message = "找不到指定的方法", Data = "找不到指定的方法" };
                        }
                        else if (Equals(pformation, null) || pformation.Length == 0)
                        {
                            try
                            {
                                if (!Equals(method.ReturnType, typeof(void)))
                                {
                                    obj = method.Invoke(invokedInstance, null);
                                    result.Data = obj;
                                    result.ResultCode = 0;
                                }
                                else
                                {
                                    method.Invoke(invokedInstance, null);
                                    result.ResultCode = 0;
                                }
                            }
                            catch (Exception ex)
                            {
                                obj = "[Exception]" + ex.Message;
                            }
                        }
                        else
                        {
                            try
                            {
                                //将json解析为参数对象
                                object[] objParamArray = JsonTool.Deserialize<object[]>(param);

                                //校验入参
                                if (Equals(null, objParamArray) || objParamArray.Count() <= 0 || objParamArray.Count() != pformation.Length)
                                {
                                    throw new Exception("[Exception]输入参数错误");
                                }

                                for (int i = 0; i < objParamArray.Count(); i++)
                                {
                                    object objParam = objParamArray[i];
                                    if (!Equals(null, objParam))
                                    {
                                        object objParamTemp = null;
                                        if (objParam is Newtonsoft.Json.Linq.JArray)
                                        {
                                            objParamArray[i] = objParamTemp = JsonTool.Deserialize<object[]>(JsonTool.Serialize(objParam));
                                        }
                                        else
                                        {
                                            objParamTemp = objParam;
                                        }

                                        if (!objParamTemp.GetType().Equals(pformation[i].ParameterType)
                                            && !string.Equals(pformation[i].ParameterType.FullName, "System.Object"))
                                        {
                                            try
                                            {
                                                objParamArray[i] = Convert.ChangeType(objParamTemp, pformation[i].ParameterType);
                                            }
                                            catch
                                            {
                                                throw new Exception("[Exception]输入参数错误");
                                            }
                                        }
                                    }
                                }

                                //执行
                                if (!Equals(method.ReturnType, typeof(void)))
                                {
                                    obj = method.Invoke(invokedInstance, objParamArray);
                                    result.Data = obj;
                                    result.ResultCode = 0;
                                }
                                else
                                {
                                    method.Invoke(invokedInstance, objParamArray);
                                    result.ResultCode = 0;
                                }
                            }
                            catch (Exception ex)
                            {
                                obj = "[Exception]输入参数错误";
                                Log.WriteLog("WinRemote ProcessRequest:" + ex.ToString());
                            }
                        }
                    }
                }
            }
            else
            {
                result = new HandleResult() { ResultCode = 1, Message = "找不到指定的方法", Data = "找不到指定的方法" };
            }

            strResult = JsonTool.Serialize(result);

            try
            {
                context.Response.ContentType = "application/json";
                System.IO.Stream output = context.Response.OutputStream;
                System.IO.StreamWriter writer = new System.IO.StreamWriter(output);
                writer.Write(strResult);
                writer.Close();
                output.Close();
            }
            catch (Exception ex)
            {
                Log.WriteLog("WinRemote ProcessRequest Error: " + ex.Message);
            }
        }
    }
}
