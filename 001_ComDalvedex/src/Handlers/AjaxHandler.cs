/*
 * Serves one HttpListener request. It reads the methodName query value and, for POST, the body,
 * then has AjaxHandlerFactory create the matching IAjaxHandler. The resulting HandleResult is
 * written back as JSON.
 */
using System;
using System.Net;
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;

namespace Com.Dalvedex.Handlers
{
    public static class AjaxHandler
    {
        public static void ProcessRequest(HttpListenerContext context)
        {
            string methodName = context.Request.QueryString["methodName"];
            HandleResult handleResult;
            try
            {
                string body = string.Empty;
                string httpMethod = context.Request.HttpMethod;
                // Only POST bodies are read, with the method compared case-insensitively; other
                // methods pass an empty body.
                if ("post".Equals(httpMethod.ToLower()))
                {
                    System.IO.Stream stream = context.Request.InputStream;
                    System.IO.StreamReader streamReader = new System.IO.StreamReader(stream);
                    body = streamReader.ReadToEnd();
                    streamReader.Close();
                    stream.Close();
                }
                if (!string.IsNullOrEmpty(methodName))
                {
                    handleResult = AjaxHandlerFactory.GetHandler(methodName).HandleRequest(context, context.Request.QueryString,body);
                }
                else
                {
                    handleResult = new HandleResult { ResultCode = 1, Message = "找不到指定的方法", Data = "找不到指定的方法" };
                }
            }
            catch (Exception ex)
            {
                // Any exception while resolving or running the handler becomes a ResultCode 1
                // result carrying its message, so the client still receives JSON.
                handleResult = new HandleResult { ResultCode = 1, Message = ex.Message, Data = ex.Message };
            }
            string returnContent = JsonTool.Serialize(handleResult);
            try
            {
                context.Response.ContentType = "application/json";
                System.IO.Stream stream = context.Response.OutputStream;
                System.IO.StreamWriter writer = new System.IO.StreamWriter(stream);
                writer.Write(returnContent);
                writer.Close();
                stream.Close();
            }
            catch (Exception ex)
            {

                // A failed write can no longer be reported to the client, so it is only logged.
                Log.WriteLog("Ajaxhandler Error: "+ ex.Message);
            }
        }

    }
}
