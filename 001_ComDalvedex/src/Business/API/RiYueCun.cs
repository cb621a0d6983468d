/*
 * Calls a remote member service over HTTP POST with JSON bodies to look up a member from a QR code
 * string, deduct from an electronic balance, and send a consumption notice after a deduction. Each
 * method builds its JSON by string concatenation, posts it through WebTool.PostHttp, and reads the
 * reply into OutPutMessage. The public methods turn that outcome into a HandleResult, where
 * ResultCode 0 means success and 1 means failure. A successful deduction queues the notice on the
 * thread pool, so the notice runs after the caller already has its result. OutPutMessage and
 * ApiUserInfoResponse are the shapes the replies are read into.
 */
using System;



using System.Collections.Generic;
using System.Threading;

using Com.Dalvedex.Common;

namespace Com.Dalvedex.Business.API
{
    #region 调用第三方方法封装
    /// <summary>
    /// Every member is static and keeps no state, so each call makes its own HTTP round trip.
    /// </summary>
    public class RiYueCun
    {
        #region 根据二维码获取会员信息
        /// <summary>
        /// 根据二维码获取会员信息
        //        方法名：POST
        //路径：api/ ProInter /GetInfoMemCode
        //请求类别：application/json
        //请求内容：QRCodeStr
        //响应返回：application/json
        //响应内容：OutPutMessage
        /// </summary>
        /// <returns></returns>
        public static HandleResult ReadCard(string qrCodeStr)
        {
             // Four outcomes give ResultCode 1: an empty code, a failed transport (Result false),
             // a reply whose httpCode is not 200, and any exception, whose message is appended to
             // Message. Only an httpCode of 200 sets Data to the member record from model1.
             string url = "https://app.riyuecun.cn/api/ProInter/GetInfoMemCode";
            // The code is placed between quotes as given; for input abc the body is
            // {"QRCodeStr":"abc"}.
            string postData = "{\"QRCodeStr\":\"" + qrCodeStr + "\"}";

            if (string.IsNullOrEmpty(qrCodeStr))
            {
                return new HandleResult
                {
                    ResultCode = 1,
                    Message = "会员信息取得失败",
                    Data = "卡号不能为空"
                };
            }
            try
            {
                // What is logged here is the request body, not the URL.
                Log.WriteLog("日月村获取会员信息url:" + postData.ToString());
                ResponsedResult responsedResult = WebTool.PostHttp(url,postData.ToString(), false, "", "application/json;charset=UTF-8");
                if (responsedResult.Result)
                {
                    OutPutMessage model = JsonTool.Deserialize<OutPutMessage>(responsedResult.Value.ToString());
                    // A successful transport alone is not enough: the service's own httpCode
                    // inside the JSON must also be 200.
                    if (model.httpCode != 200)
                    {
                        return new HandleResult
                        {
                            ResultCode = 1,
                            Message = "会员信息返回不正确",
                            Data =""
                        };
                    }
                    Log.WriteLog("日月村获取会员信息响应结果:" + JsonTool.Serialize(model.model1));
                    return new HandleResult
                    {
                        ResultCode = 0,
                        Message = "会员信息返回正确",
                        Data = model.model1,
                    };
                }
                else
                {
                    return new HandleResult
                    {
                        ResultCode = 1,
                        Message = "会员信息返回不正确",
                        Data =""
                    };
                }
            }
            catch (Exception e)
            {
                // Deserialization and connection errors end up here instead of propagating, so
                // callers only need to check ResultCode.
                return new HandleResult
                {
                    ResultCode = 1,
                    Message = "会员信息连接失败 " + e.Message,
                    Data = ""
                };
            }
        }
        #endregion
        #region 日月村电子余额扣款及消费通知
        /// <summary>
        /// 日月村电子余额扣款及消费通知
        /// 方法名 POST
        //路径    api/ ProInter / ElecBalaDeduction
        //请求类别 application/json
        //请求内容 UserId/Money
        //响应返回 application/json
        //响应内容 OutPutMessage
        /// </summary>
        /// <param name="userID">会员ID</param>
        /// <param name="money">扣款金额</param>
        /// <returns></returns>
        public static HandleResult CardByUse(string userID,double money)
        {
            // Charges money against the member's balance and, on success, starts the consumption
            // notice without waiting for it.
            string url = "https://app.riyuecun.cn/api/ProInter/ElecBalaDeduction";
            // UserId is written without quotes, so userID must be numeric text to give valid JSON.
            // For example, userID "42" gives {"UserId":42,"Money":…}, with the amount text
            // produced by Formatter.DecimalFormatter.
            string postData = "{\"UserId\":" + userID + ",\"Money\":" + Formatter.DecimalFormatter(money) + "}";
            // The body is built before this check, but concatenating a null string only inserts
            // nothing, so that order does not throw.
            if (string.IsNullOrEmpty(userID)) 
            {
                return new HandleResult
                {
                    ResultCode = 1,
                    Message = "用户ID不能为空",
                    Data = "用户ID不能为空"
                };
            }
            try
            {
                Log.WriteLog("日月村电子余额扣款url:" + postData.ToString());
                ResponsedResult responsedResult = WebTool.PostHttp(url,postData.ToString(), false, "", "application/json;charset=UTF-8");
                if (responsedResult.Result)
                {
                    OutPutMessage message = JsonTool.Deserialize<OutPutMessage>(responsedResult.Value.ToString());
                    // A non-200 httpCode in the reply counts as a failed deduction even though the
                    // HTTP call itself succeeded.
                    if (message.httpCode!=200)
                    {
                        return new HandleResult
                        {
                            ResultCode = 1,
                            Message = "电子余额扣款失败",
                            Data = ""
                        };
                    }
                    Log.WriteLog("日月村获取会员信息响应结果:" + JsonTool.Serialize(message));
                    // The notice is queued only after a confirmed deduction, and its bool result
                    // is discarded. A failed notice therefore never changes the success returned
                    // here; it only shows up in the log.
                    ThreadPool.QueueUserWorkItem((o) => 
                    {
                        SendSucesscNotice(userID,money);
                    });
                    // Data carries the whole reply envelope, unlike ReadCard, which returns only
                    // model1.
                    return new HandleResult
                    {
                        ResultCode = 0,
                        Message = "电子余额扣款成功",
                        Data = message,
                    };
                }
                else
                {
                    return new HandleResult
                    {
                        ResultCode = 1,
                        Message = "电子余额扣款失败",
                        Data = ""
                    };
                }
            }
            catch (Exception e)
            {
                return new HandleResult
                {
                    ResultCode = 1,
                    Message = "电子余额扣款失败 " + e.Message,
                    Data = ""
                };
            }
        }
        /// <summary>
        /// 推送消费通知
        /// 方法名 POST
        //路径    api/ ProInter / ConsumNotice
        //请求类别 application/json
        //请求内容 UserId/ShopMoney
        //响应返回 application/json
        //响应内容 OutPutMessage
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="money"></param>
        private static bool SendSucesscNotice(string userID, double money)
        {
            // Every path returns a bool and no exception leaves this method, because it runs on a
            // pool thread with no caller waiting; failures are logged with the user ID and amount.
            string url = "https://app.riyuecun.cn/api/ProInter/ConsumNotice";
            // Same body shape as the deduction, except the amount goes in ShopMoney.
            string postData = "{\"UserId\":" + userID + ",\"ShopMoney\":" + Formatter.DecimalFormatter(money) + "}";
        
            try
            {
                // Only the endpoint is logged here, so the user ID and amount reach the log only
                // on failure.
                Log.WriteLog("日月村消费通知url:" + url);
                ResponsedResult responsedResult = WebTool.PostHttp(url, postData.ToString(), false, "", "application/json;charset=UTF-8");
                if (responsedResult.Result)
                {
                    OutPutMessage message = JsonTool.Deserialize<OutPutMessage>(responsedResult.Value.ToString());
                    if (message.httpCode != 200)
                    {

                        Log.WriteLog("日月村发送消费通知失败，userid:" + userID + ",金额:" + money.ToString());
                        return false;
                    }
                    Log.WriteLog("日月村发送消费通知成功");
                    return true;
                }
                else
                {
                    Log.WriteLog("日月村发送消费通知失败，userid:" + userID + ",金额:" + money.ToString());
                    return false;
                }
            }
            catch (Exception e)
            {
                // The full exception text, including the stack trace, is written to the log.
                Log.WriteLog("日月村发送消费通知失败，userid:" + userID + ",金额:" + money.ToString() + "\r\n原因：" + e.ToString());
                return false;
            }
        }
        #endregion
    }

    #region 信息返回集合
    /// <summary>
    /// Reply envelope: httpCode is the service's own status, model1 holds a member record, and
    /// model2 holds a coupon list.
    /// </summary>
    public class OutPutMessage
    {
        private int HttpCode;
        public int httpCode { get => HttpCode; set => HttpCode = value; }
        private string Message;
        public string message { get => Message; set => Message = value; }
        private ApiUserInfoResponse Model1;
        public ApiUserInfoResponse model1 { get => Model1; set => Model1 = value; }
        /// <summary>
        /// Starts as an empty list, so an instance whose model2 is never set still has a non-null
        /// list.
        /// </summary>
        private List<CouponInfoResponse> Model2 = new List<CouponInfoResponse>();
        public List<CouponInfoResponse> model2 { get => Model2; set => Model2 = value; }

        public OutPutMessage()
        {
        }

        /// <summary>
        /// Assigns all four fields directly; passing null for model2 replaces the default empty
        /// list.
        /// </summary>
        public OutPutMessage(int httpCode, string message, ApiUserInfoResponse model1, List<CouponInfoResponse> model2)
        {
            HttpCode = httpCode;
            Message = message;
            Model1 = model1;
            Model2 = model2;
        }
    }
    /// <summary>
    /// Member record read from the lookup reply; userMoney is text, not a number, so any arithmetic
    /// on it needs a parse first.
    /// </summary>
    public class ApiUserInfoResponse
    {
        private int UserId;
        private string UserNickName;
        private string UserPhone;
        private string UserLevel;
        private string UserMoney;

        public ApiUserInfoResponse()
        {
        }

        public ApiUserInfoResponse(int userId, string userNickName, string userPhone, string userLevel, string userMoney)
        {
            UserId = userId;
            UserNickName = userNickName;
            UserPhone = userPhone;
            UserLevel = userLevel;
            UserMoney = userMoney;
        }

        public int userId { get => UserId; set => UserId = value; }
        public string userNickName { get => UserNickName; set => UserNickName = value; }
        public string userPhone { get => UserPhone; set => UserPhone = value; }
        public string userLevel { get => UserLevel; set => UserLevel = value; }
        public string userMoney { get => UserMoney; set => UserMoney = value; }
    }
    #endregion
    #endregion
}
