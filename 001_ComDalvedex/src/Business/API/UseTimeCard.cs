using System;
using System.Collections.Generic;
using Com.Dalvedex.Common;
using Newtonsoft.Json;

namespace Com.Dalvedex.Business.API
{
    /// <summary>
    /// 时间卡（次卡）核销
    /// </summary>
    public class UseTimeCard
    {
        /// <summary>
        /// 核销次卡，content 为页面传来的 JSON 请求体
        /// </summary>
        public static HandleResult TimeCardByUsed(string content)
        {
            try
            {
                string webBack = HttpHelper.PostHttp(Settings.MemberUrl + "/AjaxHandler.ashx?methodName=UseTimeCardForQT", content, "", "application/json");
                ResponsedResult res = JsonConvert.DeserializeObject<ResponsedResult>(webBack);
                if (res.Result)
                {
                    Dictionary<string, object> dic = JsonConvert.DeserializeObject<Dictionary<string, object>>(res.Value.ToString());
                    if (Convert.ToInt32(dic["ResultCode"]) != 0)
                    {
                        return new HandleResult() { ResultCode = 1, Message = dic["Message"].ToString(), Data = "" };
                    }
                    return new HandleResult() { ResultCode = 0, Message = "次卡核销成功", Data = Convert.ToString(dic["Data"]) };
                }
                return new HandleResult() { ResultCode = 1, Message = "次卡核销失败" + res.ErrorInfo, Data = "" };
            }
            catch (Exception ex)
            {
                return new HandleResult() { ResultCode = 1, Message = "次卡核销连接失败 " + ex.Message, Data = "" };
            }
        }
    }
}
