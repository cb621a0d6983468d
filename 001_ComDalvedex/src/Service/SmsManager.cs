/*
 * Sends an SMS through the server: the phone and text are checked, trimmed into a request,
 * serialized to JSON, RSA-encrypted and posted as form data to the SendSms handler.
 */
using Com.Dalvedex.Common;
using System;

namespace Com.Dalvedex.Service
{
    public class SmsManager
    {
        public static HandleResult<string> SendMessage(string phone, string message)
        {
            HandleResult<string> handleResult = new HandleResult<string>();

            // Blank input returns a result that carries only the error message, without contacting
            // the server.
            if (string.IsNullOrWhiteSpace(phone) || string.IsNullOrWhiteSpace(message))
            {
                handleResult.Message = "请输入正确的参数";
                return handleResult;
            }

            SendSMSRequest model = new SendSMSRequest(phone, message);

            string postData = EncryptorManager.RSAEncrypt(JsonTool.Serialize(model));
            return WebTool.PostHttpResult<string>(Settings.ServerUrl + "/AjaxHandler.ashx?methodName=SendSms", postData, needParseResult: true, contentType: "application/x-www-form-urlencoded");
        }


        public class SendSMSRequest
        {
            public SendSMSRequest(string phone, string content)
            {
                // SendMessage rejects null or blank values first, so on that path the trimmed
                // strings here are non-empty.
                MobilePhone = phone.Trim();
                Content = content.Trim();
            }

            public string MobilePhone { get; set; }
            public string Content { get; set; }
        }
    }
}
