/*
 * Exposes methods that page script calls to cancel group-buying coupons, forward order, member and
 * payment calls for the ZaiHui handlers, and reach the AI dish-recognition helpers. The batch
 * refund methods queue their work on the thread pool, post one cancel request per code to a server
 * AjaxHandler endpoint, and report back by loading a javascript: URL through DesktopInterop or by
 * showing a message. The single coupon calls build a JObject body and return the response text
 * through ToWebResult. The ZaiHui-region methods pass their arguments to ZaihuiManager.Instance or
 * ZaiHuiUtil and JSON-serialize what comes back. The FastReport methods are empty virtual hooks.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Web;
using Com.Dalvedex.API;
using Com.Dalvedex.API.ZaiHui;
using Com.Dalvedex.Business;
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;
using Newtonsoft.Json.Linq;

namespace Com.Dalvedex.Service
{
  public partial class JavaScriptInterop
  {
    //批量一键退款（扣呗券撤销）
    public void refundKbCouponOneKey(string jieSuanID, dynamic couponCodes, string validateRequestID)
    {
      // The work runs off the calling thread, so this method returns at once and the page learns
      // the outcome only through the javascript: calls at the end, never through a return value.
      ThreadPool.QueueUserWorkItem((state =>
      {
        // The loop below reads each element as a string, so a JArray from script is round-tripped
        // into object[] to give plain values instead of JSON tokens.
        if (couponCodes is JArray)
          couponCodes = JsonTool.Deserialize<object[]>(JsonTool.Serialize(couponCodes)); //将天网脚本传过来的JArray类型转换成object[]
        // flag stays true only if every code is cancelled; str gathers each failed code in
        // brackets, so failures of codes A and C give 【A】【C】.
        bool flag = true;
        string str = "";
        foreach (string Ticket_Code in couponCodes)
        {
          // A new getGuid value is sent as request_id for each code, while validateRequestID is
          // repeated as request_biz_no for every code in the batch.
          string guid = getGuid();
          // A failed cancel does not stop the loop, so the later codes are still attempted and
          // every failure is recorded.
          if (!WebTool.GetHttpResult<string>(Settings.ServerUrl + "/AjaxHandler.ashx?methodName=CancelKouBeiCoupon&request_id=" + guid + "&request_biz_no=" + validateRequestID + "&ticket_code=" + Ticket_Code.Trim(), true, 20000).CompleteSuccess)
          {
            flag = false;
            str = str + "【" + Ticket_Code.Trim() + "】";
          }
        }
        // The settlement is loaded after all cancels on both paths; when it is null, no script is
        // called and the page gets no reply.
        Dictionary<string, object> orderJieSuan = QianTai.GetOrderJieSuan(jieSuanID);
        if (flag)
        {
          // Related is sent trimmed, or as an empty string when it is blank, together with the
          // trimmed CWKMName.
          if (null != orderJieSuan)
            DesktopInterop.LoadUrl("javascript:setJieSuanForTuiKuan('" + EncodeJsString(jieSuanID) + "','" + EncodeJsString(!string.IsNullOrWhiteSpace(orderJieSuan["Related"].ToString()) ? orderJieSuan["Related"].ToString().Trim() : "") + "','" + EncodeJsString(orderJieSuan["CWKMName"].ToString().Trim()) + "')");
        }
        else if (null != orderJieSuan)
        {
          // The first table of the order is used; an order with no tables sends an empty
          // ZhuoTaiID.
          string ZhuoTaiID = "";
          List<OrderZhuoTai> orderZhuoTaiList = QianTai.GetOrderZhuoTaiList(orderJieSuan["OrderID"].ToString());
          if (orderZhuoTaiList.Count > 0)
            ZhuoTaiID = orderZhuoTaiList[0].ZhuoTaiID;
          // The message is the bracketed codes followed by 撤销失败, e.g. 【A】【C】撤销失败, sent with the
          // order ID and the table ID.
          DesktopInterop.LoadUrl("javascript:setErrorMessageForTuiKuan('" + EncodeJsString(orderJieSuan["CWKMName"].ToString().Trim()) + "','" + EncodeJsString(str + "撤销失败") + "','" + EncodeJsString(orderJieSuan["OrderID"].ToString()) + "','" + EncodeJsString(ZhuoTaiID) + "')");
        }
      }));
    }

    /// <summary>
    /// Null becomes an empty string; quotes and backslashes are escaped and no surrounding quotes
    /// are added, so the result fits inside the single-quoted literals of the generated script.
    /// </summary>
    private static string EncodeJsString(string value)
    {
      return HttpUtility.JavaScriptStringEncode(value ?? "");
    }

    #region 抖音相关

    /// <summary>
    ///  展示订单接口
    /// </summary>
    public string douyinPreCoupon(string shortUrl, string code, int groupID, int storeID, string orderID)
    {
      // The server response is returned as text through ToWebResult; nothing is parsed here.
      JObject obj = new JObject();
      obj.Add("shortUrl", shortUrl);
      obj.Add("code", code);
      obj.Add("groupID", groupID);
      obj.Add("storeID", storeID);
      obj.Add("orderID", orderID);
      return WebTool.PostHttp(Settings.WeChatApiUrl + "/AjaxHandler.ashx?methodName=DouyinPreCoupon", obj.ToString()).ToWebResult();
    }

    /// <summary>
    /// 立即核销接口
    /// </summary>
    /// <param name="shortUrl">商品短链地址</param>
    /// <param name="code">抖音券码</param>
    /// <param name="groupID">商家的分店0-N</param>
    /// <param name="storeID">门店id</param>
    /// <param name="verifyCount">核销数量（到店自取）</param>
    public string douyinCouponVerifyImmediately(string shortUrl, string code, int groupID, int storeID, string orderID, int verifyCount)
    {
      JObject obj = new JObject();
      obj.Add("shortUrl", shortUrl);
      obj.Add("code", code);
      obj.Add("groupID", groupID);
      obj.Add("storeID", storeID);
      obj.Add("orderID", orderID);
      // verifyCount is sent under the key verifyNum.
      obj.Add("verifyNum", verifyCount);

      return WebTool.PostHttp(Settings.WeChatApiUrl + "/AjaxHandler.ashx?methodName=DouyinCouponVerifyImmediately", obj.ToString()).ToWebResult();
    }

    /// <summary>
    ///  撤销券
    /// </summary>
    /// <param name="code">抖音券码</param>
    /// <param name="groupID">商家的分店0-N</param>
    /// <param name="storeID">门店id</param>
    public string douyinCouponCancel(string code, int groupID, int storeID, string orderID)
    {
      // Posts to the same DouyinCouponCancel method that refundDyCoupon calls once per code, but
      // for one code and on the calling thread.
      JObject obj = new JObject();
      obj.Add("code", code);
      obj.Add("groupID", groupID);
      obj.Add("storeID", storeID);
      obj.Add("orderID", orderID);
      return WebTool.PostHttp(Settings.WeChatApiUrl + "/AjaxHandler.ashx?methodName=DouyinCouponCancel", obj.ToString()).ToWebResult();
    }

    /// <summary>
    /// 查询用户是否已绑定用户 搜索本地数据库
    /// </summary>
    public string douyinDbCouponState(dynamic codes, string orderID, int groupID, int storeID)
    {
      // Converting a JArray to object[] lets JArray.FromObject below build the codes array from
      // plain values.
      if (codes is JArray)
        codes = JsonTool.Deserialize<object[]>(JsonTool.Serialize(codes)); //将天网脚本传过来的JArray类型转换成object[]
      JObject obj = new JObject();
      obj.Add("codes", JArray.FromObject(codes));
      obj.Add("orderID", orderID);
      obj.Add("groupID", groupID);
      obj.Add("storeID", storeID);
      return WebTool.PostHttp(Settings.WeChatApiUrl + "/AjaxHandler.ashx?methodName=DouyinDbCouponState", obj.ToString()).ToWebResult();
    }


    /// <summary>
    /// 团购退款 抖音
    /// </summary>
    public void refundDyCoupon(string storeID, string groupID, string jieSuanUID, dynamic couponCodes, string orderID, string callbackFunc)
    {
      // groupID and storeID are strings here, not int as in douyinCouponCancel, so they go into
      // the JSON body as string values.
      ThreadPool.QueueUserWorkItem((state =>
      {
        // Unlike refundKbCouponOneKey, str keeps only the text of the latest failure, so with two
        // failed codes only the second message is shown.
        bool flag = true;
        string str = "";
        foreach (string code in couponCodes)
        {
          JObject obj = new JObject();
          obj.Add("code", code);
          obj.Add("groupID", groupID);
          obj.Add("storeID", storeID);
          obj.Add("orderID", orderID);
          ResponsedResult responsedResult = WebTool.PostHttp(Settings.WeChatApiUrl + "/AjaxHandler.ashx?methodName=DouyinCouponCancel", obj.ToString());
          // A code counts as cancelled only when the request succeeded and ResultCode is the text
          // 0; a failed request reports ErrorInfo, otherwise the server's Message is reported.
          JObject jobject = JObject.Parse(responsedResult.Value.ToString());
          if (responsedResult.Result && jobject["ResultCode"].ToString().Equals("0"))
            continue;
          else if (!responsedResult.Result)
          {
            flag = false;
            str = responsedResult.ErrorInfo;
          }
          else if (!jobject["ResultCode"].ToString().Equals("0"))
          {
            flag = false;
            str = jobject["Message"].ToString();
          }
        }
        // Success calls back only when callbackFunc is non-empty; if every code is cancelled but
        // there is no callback, ShowMessage is reached with str still empty.
        if (flag && !string.IsNullOrEmpty(callbackFunc))
          DesktopInterop.LoadUrlSpecialType(E_TAB_TYPE.OtherPage, "javascript:" + callbackFunc + "('" + EncodeJsString(jieSuanUID) + "')");
        else
          DesktopInterop.ShowMessage(str);
      }));
    }
    #endregion


    #region 快手相关

    /// <summary>
    /// 团购退款 快手券
    /// </summary>
    public void refundKwaiCoupon(string storeID, string groupID, string jieSuanUID, dynamic couponCodes, string orderID, string callbackFunc)
    {
      // Same flow as refundDyCoupon, but against KwaiCouponCancel, and a failure is shown in a
      // message box titled 错误.
      ThreadPool.QueueUserWorkItem((state =>
      {
        bool flag = true;
        string str = "";
        foreach (string code in couponCodes)
        {
          JObject obj = new JObject();
          obj.Add("code", code);
          obj.Add("groupID", groupID);
          obj.Add("storeID", storeID);
          obj.Add("orderID", orderID);
          ResponsedResult responsedResult = WebTool.PostHttp(Settings.WeChatApiUrl + "/AjaxHandler.ashx?methodName=KwaiCouponCancel", obj.ToString());
          JObject jobject = JObject.Parse(responsedResult.Value.ToString());
          if (responsedResult.Result && jobject["ResultCode"].ToString().Equals("0"))
            continue;
          else if (!responsedResult.Result)
          {
            flag = false;
            str = responsedResult.ErrorInfo;
          }
          else if (!jobject["ResultCode"].ToString().Equals("0"))
          {
            flag = false;
            str = jobject["Message"].ToString();
          }
        }
        if (flag && !string.IsNullOrEmpty(callbackFunc))
          DesktopInterop.LoadUrlSpecialType(E_TAB_TYPE.OtherPage, "javascript:" + callbackFunc + "('" + EncodeJsString(jieSuanUID) + "')");
        else
          DesktopInterop.ShowMessageBox(str, "错误");
      }));
    }

    #endregion


    #region 再惠相关
    /// <summary>
    /// 接受订单
    /// </summary>
    public bool acceptZaiHuiOrder(string recordID) {
      // The factory result is cast with as, so a handler of any other type gives null and the
      // method returns false without showing a message.
      ZaiHuiOrderHandler instance = ThirdOrderFactory.GetInstance(E_THIRD_DEVELOPER.再惠) as ZaiHuiOrderHandler;
      if (instance != null) {
        if (instance.AcceptOrder(recordID, out string errMsg)) {
          return true;
        }
        else {
          // The handler's error text is shown before false goes back to script.
          showErrorMsg(errMsg);
          return false;
        }
      }
      else {
        return false;
      }
    }

    /// <summary>
    /// 拒绝订单
    /// </summary>
    public bool refuseZaiHuiOrder(string childOrderCode, string reason) {
      // Same pattern as acceptZaiHuiOrder; only a handler failure shows errMsg.
      ZaiHuiOrderHandler instance = ThirdOrderFactory.GetInstance(E_THIRD_DEVELOPER.再惠) as ZaiHuiOrderHandler;
      if (instance != null) {
        if (instance.RefuseOrder(childOrderCode, reason, out string errMsg)) {
          return true;
        }
        else {
          showErrorMsg(errMsg);
          return false;
        }
      }
      else {
        return false;
      }
    }

    /// <summary>
    /// 微信退款
    /// </summary>
    /// <param name="zhuoTaiID">用于退款失败弹框显示参数传递</param>
    public string refundZaiHuiOrder(string orderID, string jieSuanID, string zhuoTaiID) {
      String message = "";
      // ZaiHuiUtil.RefundOrder fills message through the out parameter; it is copied into the
      // result only on failure.
      bool result = ZaiHuiUtil.RefundOrder(orderID, out message);

      // Maps the outcome to ResultCode 0 with an empty Message on success, or ResultCode 1 with
      // the util's message on failure; Data is empty either way.
      HandleResult hr = new HandleResult();
      if (result) {
        hr.Message = "";
        hr.Data = "";
        hr.ResultCode = 0;
      }
      else {
        hr.Message = message;
        hr.Data = "";
        hr.ResultCode = 1;
      }

      return JsonTool.Serialize(hr);
    }

    /// <summary>
    /// 根据手机号判断会员是否已存在
    /// returns 0: 已存在, 1: 未存在, 2:请求失败
    /// </summary>
    public string getZaiHuiMemberInfo(string phone) {
      // The manager's result is serialized as returned; this method adds no status mapping of its
      // own.
      var result = ZaihuiManager.Instance.GetZaiHuiMemberInfo(phone);
      return JsonTool.Serialize(result);
    }

    /// <summary>
    /// 获取会员余额和可用积分
    /// </summary>
    public string getZaiHuiMemberConfig(string phone) {
      var result = ZaihuiManager.Instance.GetZaiHuiMemberConfig(phone);
      return JsonTool.Serialize(result);
    }

    /// <summary>
    /// 手机号和验证码注册微信会员
    /// </summary>
    public string registerZaiHuiMember(string phone) {
      var result = ZaihuiManager.Instance.RegisterZaiHuiMember(phone);
      return JsonTool.Serialize(result);
    }

    /// <summary>
    /// 再惠会员，返回微信支付二维码
    /// </summary>
    public string createHuiPayOrder(string paramString) {
      // Like the member calls around it, this passes paramString to the manager unparsed and
      // serializes whatever comes back.
      var result = ZaihuiManager.Instance.CreateHuiPayOrder(paramString);
      return JsonTool.Serialize(result);
    }

    /// <summary>
    /// 再惠会员，关闭支付订单
    /// </summary>
    public string closeHuiPayOrder(string orderNumber) {
      var result = ZaihuiManager.Instance.CloseHuiPayOrder(orderNumber);
      return JsonTool.Serialize(result);
    }

    /// <summary>
    /// 查询订单支付状态
    /// </summary>
    public string queryHuiPayOrder(string orderNumber) {
      var result = ZaihuiManager.Instance.QueryHuiPayStatus(orderNumber);
      return JsonTool.Serialize(result);
    }

    /// <summary>
    /// 标记会员支付结果
    /// </summary>
    public string markHuiPayStatus(string orderNumber, string paramString) {
      // Both the order number and the raw paramString are forwarded; this method does no
      // validation.
      var result = ZaihuiManager.Instance.MarkHuiPayStatus(orderNumber, paramString);
      return JsonTool.Serialize(result);
    }

    /// <summary>
    /// 再惠会员，券金额为0，修改订单的再惠支付状态
    /// </summary>
    public string markHuiPayStatusWhenZero(string orderNumber) {
      var result = ZaihuiManager.Instance.MarkHuiPayStatusWhenZero(orderNumber);
      return JsonTool.Serialize(result);
    }

    /// <summary>
    /// 查询再惠订单支付状态
    /// </summary>
    public string queryZaiHuiOrderStatus(string orderNumber) {
      // The result is typed as HandleResult, the same type refundZaiHuiOrder builds.
      HandleResult result = ZaihuiManager.Instance.QueryZaiHuiOrderStatus(orderNumber);
      return JsonTool.Serialize(result);
    }

    /// <summary>
    /// 获取与该订单相关的打包单
    /// </summary>
    public string getRelatedZaiHuiOrder(string orderID) {
      // These ZaiHuiUtil calls run on the calling thread and return the serialized result straight
      // to script.
      var result = ZaiHuiUtil.GetRelatedZaiHuiOrder(orderID);
      return JsonTool.Serialize(result);
    }

    /// <summary>
    /// 快餐模式，下单人数为0
    /// </summary>
    public string getFastFoodOrderAmounts(string orderID) {
      var result = ZaiHuiUtil.GetFastFoodOrderAmounts(orderID);
      return JsonTool.Serialize(result);
    }

    /// <summary>
    /// 取券验证
    /// </summary>
    public string validityCoupon(string visitPaymentType, string visitUid, string orderID, string membershipParamString) {
      // All four arguments are forwarded as strings; membershipParamString is not parsed here.
      var result = ZaiHuiUtil.ValidityCoupon(visitPaymentType, visitUid, orderID, membershipParamString);
      return JsonTool.Serialize(result);
    }

    /// <summary>
    /// 再惠会员，披萨模式验证会员支付密码
    /// </summary>
    public string calcHuiPayResult(string payInputString, string orderID) {
      var result = ZaiHuiUtil.CalcHuiPayResult(payInputString, orderID);
      return JsonTool.Serialize(result);
    }

    #endregion

        #region FastReport设计相关
    /// <summary>
    /// The bodies are empty, so calling these on this class does nothing; a derived class must
    /// override them to produce or design any report.
    /// </summary>
    public virtual void jieZhangDanFastReportDesign(string orderId,bool isBuDa,string type){}
    public virtual void duiZhangDanFastReportDesign(string orderId,string type,string templateId){}
    public virtual void jiebanDanFastReportDesign(string banciId,string type){}
    public virtual void memberRechargeFastReport(string orderJsonString,string type){}
    public virtual void memberConsumeFastReport(string consumeJsonString,string cwkmName,bool isShowZengSong,string type){}
    public virtual void keYongDanFastReport(string orderJsonString,string orderZhuoTaiId,string type){}
    public virtual void printZhiZuoDanWithFastReport(string printerID,string sendDishes){}
    public virtual void zhiZuoDanFastReportSetting(){}
    public virtual void zhiZuoZongDanFastReportSetting(){}
    public virtual void printTongZhiDanWithFastReport(string printerID,string zhuoTaiName,string canBieName,string danjuDesc){}
    public virtual void banquetFastReport(string preorderID,string type){}
    public virtual void huiYuanJiebanDanFastReport(string banciDataString,string sumInfoDataString,string type){}
    public virtual void kaiKaTongZhiDanFastReport(string orderInfoString,string type){}
    public virtual void tongZhiDanFastReportSetting(){}
    #endregion

    
    #region AI使用成功相关接口
    /// <summary>
    /// AiFactory.GetAiInstance is called on every call, and its string result goes back to script
    /// as is.
    /// </summary>
    public string initAi()
    {
      return AiFactory.GetAiInstance().InitAi();
    }
    #endregion
    
    #region AI质检店家相关接口

    /// <summary>
    /// type is 1 when script omits the argument.
    /// </summary>
    public string aiAutoControl(int type = 1)
    {
      return AiFactory.GetAiInstance().AiAutoControl(type);
    }
    public string predict(string b64Image)
    {
      return AiFactory.GetAiInstance().PredictFood(b64Image);
    }

    /// <summary>
    /// A new ChelmeyTool is created for each call, unlike the methods that go through AiFactory.
    /// </summary>
    public string createLibrary()
    {
      return new  ChelmeyTool().CreateLibrary();
    }
    

    public string testFood(string b64Image)
    {
      // data:, is what a canvas gives from toDataURL when it has zero width or height, so an empty
      // image returns empty text without calling the tool.
      if (b64Image == "data:,")
        return "";
      return  new ChelmeyTool().TestFood(b64Image);
    }
    

    public string detect(string b64Image)
    {
      return AiFactory.GetAiInstance().DetectFoodItem(b64Image);
    }

    /// <summary>
    /// key names the food item, and b64Images is passed on as one string.
    /// </summary>
    public string addFoodItem(string key,string b64Images)
    {
      return AiFactory.GetAiInstance().AddFoodItem(key,b64Images);
    }

    public string deleteFoodItem(string key)
    {
      return AiFactory.GetAiInstance().DeleteFoodItem(key);
    }

    /// <summary>
    /// A new AIDishPredict is created for each call; the dish-type queries use it directly.
    /// </summary>
    public string getDishType()
    {
      return new AIDishPredict().GetDishType();
    }

    public string getDishTypePaging(int PageIndex, int PageSize)
    {
      // The page index and page size are forwarded unchanged; their base and limits are left to
      // AIDishPredict.
      return new AIDishPredict().GetDishTypePaging(PageIndex,PageSize);
    }

    public string getDishByType(string TypeCode, string Filter, int PageIndex, int PageSize)
    {
      return new AIDishPredict().GetDishByType(TypeCode, Filter, PageIndex, PageSize);
    }

    public string getDishByTypeWithFeature(string TypeCode, string Filter, int PageIndex, int PageSize)
    {
      // Unlike getDishByType, this variant goes through the AiFactory instance rather than a new
      // AIDishPredict.
      return AiFactory.GetAiInstance().GetDishByTypeWithFeature(TypeCode, Filter, PageIndex, PageSize);
    }

    public string dishImageQuery(string key)
    {
      // A new ChelmeyTool looks up the images stored under key.
      return new  ChelmeyTool().DishImageQuery(key);
    }

    #endregion
  }
}
