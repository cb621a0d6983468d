/*
 * Runs a mobile payment for one order and turns every reply about it into settlement records.
 * BeginPay sends the payment request through ToPay. It then polls the payment center on a
 * background task every 5000 ms, for up to 120 seconds, until a final answer arrives. The request
 * reply, each final poll reply, pushed callbacks and Supplement lookups are all wrapped as
 * PayResult and put on one static queue, which HandleReceivePayResult drains on one worker at a
 * time. That worker raises the static events and, on success, picks a cwkm and writes
 * OrderJieSuan, StoreDeposit or AbnormalSettlement rows. Active instances sit in a static list
 * keyed by order UID, so a second payment for the same order stops the first one's polling.
 */
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;
using Com.Dalvedex.Handlers;
using Com.Dalvedex.Print;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
namespace Com.Dalvedex.Business
{
  /// <summary>
  /// Each instance holds one payment attempt for one order. The static members below are shared by
  /// every instance and by the callers that feed results in from outside.
  /// </summary>
  public class MobilePay
  {
    /// <summary>
    /// 支付收款客户端使用的接口方式
    /// </summary>
    private E_MOBILE_PAY_METHOD PayMethod { get; set; }
    /// <summary>
    /// 访问支付收款服务端使用的支付方式
    /// </summary>
    private E_MOBILE_PAY_TYPE PayType { get; set; }
    /// <summary>
    /// 使用的财务科目
    /// </summary>
    private string CwkmUID { get; set; }
    /// <summary>
    /// 要支付的订单
    /// </summary>
    private OrderInfo PayOrder { get; set; }
    /// <summary>
    /// 当前支付的标识Key
    /// </summary>
    public string Key => PayOrder != null ? PayOrder.UID : CommonTool.GetGuid();
    /// <summary>
    /// 是否可查询标识
    /// </summary>
    private bool CanQuery { get; set; }
    /// <summary>
    /// 查询支付超时的时间，单位：秒
    /// </summary>
    private int QueryTimeOut => 120;
    /// <summary>
    /// 查询支付间隔时间，单位：毫秒
    /// </summary>
    private int QueryInterval => 5000;
    /// <summary>
    /// 开始查询时间
    /// </summary>
    private DateTime BeginQueryTime { get; set; }
    /// <summary>
    /// 支付
    /// </summary>
    /// <param name="ordeInfo">要支付的订单实体</param>
    /// <param name="type">支付方式</param>
    /// <param name="cwkmID">财务科目UID</param>
    public MobilePay(OrderInfo ordeInfo, E_MOBILE_PAY_TYPE type, string cwkmID)
    {
      // Reads the local setting "mobilepaymanner" (default 0) and casts it to the enum. The value
      // decides whether BeginPay needs a scan code and which endpoint and parameter layout ToPay
      // uses.
      this.PayMethod = (E_MOBILE_PAY_METHOD)Settings.GetLocalSetting<int>("mobilepaymanner", 0);
      this.PayOrder = ordeInfo;
      this.PayType = type;
      this.CwkmUID = cwkmID;
    }
    /// <summary>
    /// 开始支付
    /// </summary>
    /// <param name="payMoney"></param>
    /// <param name="scanCode"></param>
    /// <param name="errorMsg"></param>
    public void BeginPay(decimal payMoney, string scanCode, out string errorMsg)
    {
      errorMsg = "";
      // A scan code is required only in RUN_FROM_CASHIER mode. Without one, errorMsg is set and
      // nothing is sent or registered.
      if (PayMethod == E_MOBILE_PAY_METHOD.RUN_FROM_CASHIER && string.IsNullOrWhiteSpace(scanCode))
      {
        errorMsg = "缺少支付条码";
        return;
      }
      // 在发起支付前打开查询：支付回答若已是结果，处理它时的停止查询不会再被这里打开
      CanQuery = true;
      // The timeout is measured from this moment, so the 120 seconds include the round trip of the
      // payment request itself.
      BeginQueryTime = DateTime.Now;
      // ToPay registers this instance and queues the immediate reply only when the request
      // succeeds. A failed request leaves nothing registered.
      HandleResult<string> payResult = ToPay(payMoney, scanCode, CwkmUID);
      // When the request fails, the server's message is handed back through errorMsg and no poll
      // is started. CanQuery stays true, but nothing reads it.
      if (!payResult.CompleteSuccess)
      {
        errorMsg = payResult.Message;
        return;
      }
      // Returns straight away; the caller learns the outcome only through the static events raised
      // by the queue worker.
      QueryPayResultAsync();
    }
    /// <summary>
    /// 停止查询
    /// </summary>
    private void StopQuery()
    {
      // Only clears the flag. A poll already waiting on its HTTP call finishes it, and the check
      // in its finally block then ends the loop.
      CanQuery = false;
    }
    /// <summary>
    /// 异步查询支付结果
    /// </summary>
    private void QueryPayResultAsync()
    {
      // The first poll waits one full interval so the server has time to process the request
      // before it is asked for a result.
      Task.Run(() =>
      {
        Thread.Sleep(QueryInterval);
        QueryPayResult();
      });
    }
    /// <summary>
    /// 查询支付结果
    /// </summary>
    private void QueryPayResult()
    {
      // CanQuery is checked again each round. It is cleared by the instance StopQuery (via
      // OnFinishPay or when another payment for the same order replaces this one) or after a final
      // poll reply.
      if (!CanQuery)
      {
        return;
      }
      // For example, polls start about 5 seconds apart and each may wait up to the 20000 request
      // timeout. The first round to find 120 or more seconds elapsed raises TIMEOUT. OnFinishPay
      // then unregisters the order, and the early return skips the reschedule in finally.
      if (DateTime.Now.Subtract(BeginQueryTime).TotalSeconds >= QueryTimeOut)
      {
        OnFinishPay(PayOrder.UID, E_PAY_RESULT.TIMEOUT, "");
        return;
      }
      // The query identifies the payment by store, order UID, pay type as its integer value, and
      // cwkm, the same values sent with the payment request.
      string url = Settings.PayCenterUrl + "/AjaxHandler.ashx?methodName=PayQuery&storeid=" + UserManager.CurrentStoreID.ToString() + "&orderid=" + PayOrder.UID + "&paytype=" + ((int)PayType).ToString() + "&cwkmid=" + CwkmUID;
      try
      {
        // The call is given a 20000 timeout; any exception it throws lands in the catch below and
        // does not end the polling.
        HandleResult<string> queryResult = WebTool.GetHttpResult<string>(url, true, 20000);
        if (queryResult.CompleteSuccess && !string.IsNullOrWhiteSpace(queryResult.Data))
        {
          // Every '(' and ')' is removed so a reply wrapped in parentheses parses as a JSON
          // object. Parentheses inside values are removed as well.
          string data = queryResult.Data.Replace("(", "").Replace(")", "");
          Dictionary<string, object> content = JsonTool.Deserialize<Dictionary<string, object>>(data);
          if (content != null && content.ContainsKey("Result"))
          {
            // Success needs a truthy Result and a Status whose text is exactly "1"; a falsy Result
            // is a failure. For example, {Result:true, Status:"2"} is neither, so nothing is
            // queued and polling goes on. Intermediate states such as a QR code prompt or waiting
            // for a password reach the worker only through the request reply or pushed callbacks,
            // not through this poll.
            bool paySuccess = content.ContainsKey("Status") && CommonTool.ConvertToBool(content["Result"]) && content["Status"] != null && string.Equals(content["Status"].ToString(), "1");
            bool payFail = !CommonTool.ConvertToBool(content["Result"]);
            if (paySuccess || payFail)
            {
              // The final reply goes through the same queue as every other source, tagged QUERY.
              // Clearing CanQuery stops the finally block from scheduling another round.
              AddPayResultQueue(data, E_PAY_GET_MANNER.QUERY);
              CanQuery = false;
            }
          }
        }
      }
      catch (Exception)
      {
        // A network or parsing error only shows a message. Polling carries on, so a connection
        // that drops briefly does not end the payment; the timeout still applies.
        DesktopInterop.ShowMessage("查询支付数据访问错误，请检查网络！");
      }
      finally
      {
        // The next round calls this method again on the same task thread after sleeping. The loop
        // ends only on a cleared flag or the timeout check.
        if (CanQuery)
        {
          Thread.Sleep(QueryInterval);
          QueryPayResult();
        }
      }
    }
    /// <summary>
    /// 发起支付
    /// </summary>
    /// <param name="payMoney"></param>
    /// <param name="scanCode"></param>
    /// <param name="cwkmID"></param>
    /// <returns></returns>
    private HandleResult<string> ToPay(decimal payMoney, string scanCode, string cwkmID)
    {
      // Logs order code, amount, pay type and method before any request, so an attempt is recorded
      // even if the request throws.
      Log.WriteLog("发起手机支付，订单号" + PayOrder.OrderCode + ",金额:" + payMoney.ToString() + ",payType:" + PayType.ToString() + ",PayMethod" + PayMethod.ToString());
      string param = InitParam(PayOrder, PayType, PayMethod, payMoney, scanCode, cwkmID);
      string dishesParam = "";
      // With UseZaiHui the order's BAK6 text is sent unchanged as the body. Otherwise the body is
      // the encoded dish list, which is empty for most pay types.
      if (Settings.UseZaiHui())
      {
        dishesParam = PayOrder.BAK6;
      }
      else
      {
        dishesParam = GetEncryptedDishesParam(PayOrder, PayType);
      }
      HandleResult<string> payResult;
      // Server mode posts the parameter string as a form body to ServerUrl (the retry argument is
      // 3), and dishesParam is not sent. Cashier mode puts the parameters in the query string of
      // the pay center's TPay call and sends dishesParam as the body.
      if (PayMethod == E_MOBILE_PAY_METHOD.RUN_FROM_SERVER)
      {
        payResult = WebTool.TryPostHttpResult<string>(Settings.ServerUrl + "/AjaxHandler.ashx?methodName=GetPayQrCodeHandler", param, true, 3, "", "application/x-www-form-urlencoded");
      }
      else
      {
        payResult = WebTool.PostHttpResult<string>(Settings.PayCenterUrl + "/AjaxHandler.ashx?methodName=TPay&" + param, dishesParam, true, "", "application/x-www-form-urlencoded");
      }
      // The instance is registered before the reply is queued. If the reply is already final, the
      // worker's OnFinishPay then finds this order in the list and stops its polling, the case the
      // comment in BeginPay relies on.
      if (payResult.CompleteSuccess)
      {
        AddMobilePay(this);
        AddPayResultQueue(payResult.Data, E_PAY_GET_MANNER.REQUEST);
      }
      return payResult;
    }
    /// <summary>
    /// 生成支付参数
    /// </summary>
    /// <param name="ordeInfo"></param>
    /// <param name="payType"></param>
    /// <param name="payMethod"></param>
    /// <param name="payMoney"></param>
    /// <param name="scanCode"></param>
    /// <param name="cwkmID"></param>
    /// <returns></returns>
    private string InitParam(OrderInfo ordeInfo, E_MOBILE_PAY_TYPE payType, E_MOBILE_PAY_METHOD payMethod, decimal payMoney, string scanCode, string cwkmID)
    {
      // The order's table names are sent as ordermemo.
      string zhuoTaiNames = QianTai.GetZhuoTaiNames(ordeInfo.UID);
      // Amounts and enums are written with ToString. The pay type and method go as their integer
      // values, undiscountmoney is always 0, and bar carries the scan code, which may be empty in
      // server mode.
      return "action=pay&storeid=" + UserManager.CurrentStoreID.ToString() + "&paytype=" + ((int)payType).ToString() + "&paymethod=" + ((int)payMethod).ToString() +
        "&totalmoney=" + payMoney.ToString() + "&undiscountmoney=0&orderid=" + ordeInfo.UID + "&ordercode=" + ordeInfo.OrderCode + "&ordermemo=" + zhuoTaiNames +
        "&bar=" + scanCode + "&cwkmid=" + cwkmID;
    }
    /// <summary>
    /// 获取加密后的支付菜品参数
    /// </summary>
    /// <param name="ordeInfo"></param>
    /// <param name="payType"></param>
    /// <returns></returns>
    private string GetEncryptedDishesParam(OrderInfo ordeInfo, E_MOBILE_PAY_TYPE payType)
    {
      // A null order gives an empty body, not an exception.
      if (ordeInfo == null)
      {
        return "";
      }
      // A dish list is built only for ALIPAY when IsUseKouBeiPay is on, for the cases
      // IsUseLianTuoFu accepts, or for OM. Every other type sends an empty body.
      if (!((payType == E_MOBILE_PAY_TYPE.ALIPAY && IsUseKouBeiPay()) || IsUseLianTuoFu(payType) || payType == E_MOBILE_PAY_TYPE.OM))
      {
        return "";
      }
      ArrayList dishes = GetPayDishes(payType, ordeInfo.UID);
      // An order with no qualifying dishes also sends an empty body instead of an empty JSON
      // array.
      if (dishes.Count <= 0)
      {
        return "";
      }
      // The dish list is serialized to JSON and then Base64-encoded with EncryptorManager.
      return EncryptorManager.EncodeBase64(JsonTool.Serialize(dishes));
    }
    /// <summary>
    /// 获取支付的菜品明细
    /// </summary>
    /// <param name="payType"></param>
    /// <param name="orderID"></param>
    /// <returns></returns>
    private ArrayList GetPayDishes(E_MOBILE_PAY_TYPE payType, string orderID)
    {
      ArrayList dishes = new ArrayList();
      // Only top-level dish rows of the order are read (ParentID null or empty), and rows with
      // DishStatusID 0 are skipped. The order ID is quote-escaped before it is placed in the text.
      string sql = "SELECT OrderZhuoTaiDish.UID,OrderZhuoTaiDish.DishName,BaseDish.DishCode,OrderZhuoTaiDish.DishNum,OrderZhuoTaiDish.DishPrice,OrderZhuoTaiDish.DishPaidMoney FROM OrderZhuoTaiDish with(nolock) INNER JOIN BaseDish with(nolock) ON BaseDish.UID = OrderZhuoTaiDish.DishID WHERE OrderZhuoTaiDish.OrderID='" + EscapeSql(orderID) + "' AND OrderZhuoTaiDish.DishStatusID <> 0 AND IFNULL(OrderZhuoTaiDish.ParentID,'') = '' ";
      if (payType == E_MOBILE_PAY_TYPE.OM)
      {
        // For OM the query also keeps only BaseDish rows with IsCommodity = 0.
        sql += " AND BaseDish.IsCommodity = 0 ";
      }
      foreach (Dictionary<string, object> dish in EntityTool.ToDictionaryList(DataManager.Instance.ExecuteQueryReturnTable(sql, null)))
      {
        // The quantity goes through Formatter.GetFormattedNum with precision 3 before it is tested
        // and used as a divisor.
        decimal dishNum = Formatter.GetFormattedNum(Convert.ToDecimal(dish["DishNum"]), 3);
        // Rows whose quantity is zero or negative are dropped, which also keeps the division below
        // from dividing by zero.
        if (dishNum > 0)
        {
          // DishPrice is derived as paid money per unit, not taken from DishPrice. For example,
          // DishPaidMoney 30 with DishNum 2 gives 15, passed through GetMoneyFormatter.
          dishes.Add(new
          {
            DishCode = dish["DishCode"].ToString(),
            DishName = dish["DishName"].ToString(),
            DishNum = dishNum,
            DishPrice = Formatter.GetMoneyFormatter(Convert.ToDecimal(dish["DishPaidMoney"]) / dishNum)
          });
        }
      }
      return dishes;
    }
    /// <summary>
    /// Holds trade numbers marked as cancelled through AddCancelList. A success reply for one of
    /// them is reported as EXIST and adds no settlement.
    /// </summary>
    private static ConcurrentBag<string> cancelMobilePayList = new();
    /// <summary>
    /// 当前会话的支付收款列表
    /// </summary>
    private static SortedList<string, MobilePay> mobilePayList = new();
    /// <summary>
    /// All pending replies, whatever their source, wait here until HandleReceivePayResult takes
    /// them in FIFO order.
    /// </summary>
    private static ConcurrentQueue<PayResult> payResultQueue = new();

    /// <summary>
    /// 手机支付收款完成事件
    /// </summary>
    public static event PayFinishedHandler PayFinishEvent;
    /// <summary>
    /// 手机支付收款成功添加付款方式后事件
    /// </summary>
    public static event PayMannerChangedHandler PayMannerChangedEvent;
    /// <summary>
    /// 等待输入支付密码事件
    /// </summary>
    public static event WaitPayPasswordHandler WaitPayPasswordEvent;
    /// <summary>
    /// 提示用户扫收款二维码事件
    /// </summary>
    public static event NotifyQrCodeHandler NotifyQrCodeEvent;
    /// <summary>
    /// 添加支付
    /// </summary>
    /// <param name="payObj"></param>
    private static void AddMobilePay(MobilePay payObj)
    {
      // Keys are order UIDs, so an earlier instance for the same order is stopped and replaced.
      // Only the newest attempt per order stays registered and keeps polling.
      lock (mobilePayList)
      {
        if (mobilePayList.ContainsKey(payObj.Key))
        {
          mobilePayList[payObj.Key].StopQuery();
          mobilePayList.Remove(payObj.Key);
        }
        mobilePayList.Add(payObj.Key, payObj);
      }
    }
    /// <summary>
    /// 从支付列表中移除支付
    /// </summary>
    /// <param name="key"></param>
    private static void RemoveMobilePay(string key)
    {
      // Removes the entry under the list lock but does not clear its CanQuery flag.
      lock (mobilePayList)
      {
        mobilePayList.Remove(key);
      }
    }
    /// <summary>
    /// 停止查询
    /// </summary>
    /// <param name="key"></param>
    private static void StopQuery(string key)
    {
      // Stops and unregisters the payment for an order. An order that is not registered is
      // ignored, so calling this more than once does no harm.
      lock (mobilePayList)
      {
        if (mobilePayList.ContainsKey(key))
        {
          mobilePayList[key].StopQuery();
          mobilePayList.Remove(key);
        }
      }
    }

    /// <summary>
    /// Set under the queue lock by the single active drain, so other tasks started by
    /// AddPayResultQueue return at once while a drain runs.
    /// </summary>
    private static bool IsHandlingQueue { get; set; }

    /// <summary>
    /// Pushed payment callbacks enter the same queue, tagged RECEIVED.
    /// </summary>
    private static void PayMessageListenerFactory_ReceivePayCallEvent(string receiveData)
    {
      AddPayResultQueue(receiveData, E_PAY_GET_MANNER.RECEIVED);
    }
    /// <summary>
    /// 触发支付收款完成事件
    /// </summary>
    /// <param name="OrderID"></param>
    /// <param name="result"></param>
    /// <param name="message"></param>
    public static void OnFinishPay(string OrderID, E_PAY_RESULT result, string message)
    {
      // Subscribers run synchronously on the calling thread, which is either the queue worker or a
      // polling task. Polling for the order is stopped only after they return.
      if (PayFinishEvent != null)
      {
        PayFinishEvent(OrderID, result, message);
      }
      StopQuery(OrderID);
    }
    /// <summary>
    /// 添加付款方式后的回调
    /// </summary>
    /// <param name="OrderID"></param>
    /// <param name="manner"></param>
    public static void OnPayMannerChanged(string OrderID, E_MOBILE_PAY_MANNER_ADD_RESULT manner, string message = "")
    {
      // Raised after a settlement attempt with SUCCESS, ABNORMAL or FAIL. On FAIL, message carries
      // the reason.
      if (PayMannerChangedEvent != null)
      {
        PayMannerChangedEvent(OrderID, manner, message);
      }
    }

    public static void OnWaitPayPassword(string OrderID)
    {
      // Raised for a PAY_ING status, except when the reply's BackPayType is JD.
      if (WaitPayPasswordEvent != null)
      {
        WaitPayPasswordEvent(OrderID);
      }
    }

    public static void OnNotifyQrCode(string OrderID, string message)
    {
      // Raised for a QrCode status with the server's Message text. Polling continues.
      if (NotifyQrCodeEvent != null)
      {
        NotifyQrCodeEvent(OrderID, message);
      }
    }

    /// <summary>
    /// 将返回的支付数据添加到处理队列
    /// </summary>
    /// <param name="receiveData"></param>
    public static void AddPayResultQueue(string receiveData, E_PAY_GET_MANNER manner)
    {
      // Public entry point for outside callers. The manner tag later decides, for example, whether
      // a failed reply raises anything.
      AddPayResultQueue(new PayResult(receiveData, manner));
    }
    private static void AddPayResultQueue(PayResult result)
    {
      // Enqueueing under the same lock that guards IsHandlingQueue keeps the enqueue from
      // interleaving with a drain's claim of the flag.
      lock (payResultQueue)
      {
        payResultQueue.Enqueue(result);
      }
      // Each enqueue starts its own task. If a drain is already running, that task returns at once
      // and the running drain picks the item up from the queue.
      Task.Factory.StartNew(() =>
      {
        HandleReceivePayResult();
      });
    }
    /// <summary>
    /// 订单是否被取消的支付
    /// </summary>
    /// <param name="outTradeNo"></param>
    /// <returns></returns>
    public static bool HasCancel(string outTradeNo)
    {
      // Returns true for any trade number added through AddCancelList in this process.
      return cancelMobilePayList.Contains(outTradeNo);
    }
    /// <summary>
    /// 添加取消手机支付的表示
    /// </summary>
    /// <param name="outTradeNo"></param>
    public static void AddCancelList(string outTradeNo)
    {
      // The check avoids adding duplicates, since ConcurrentBag accepts repeated values.
      if (!cancelMobilePayList.Contains(outTradeNo))
      {
        cancelMobilePayList.Add(outTradeNo);
      }
    }
    /// <summary>
    /// 处理支付收款服务端返回的支付结果
    /// </summary>
    private static void HandleReceivePayResult()
    {
      // Only the first task to find the flag clear proceeds; the rest leave the queue to it.
      lock (payResultQueue)
      {
        if (IsHandlingQueue)
        {
          return;
        }
        IsHandlingQueue = true;
      }
      try
      {
        // Keeps draining until the queue is empty, so results enqueued during handling are also
        // processed by this pass.
        while (!payResultQueue.IsEmpty)
        {
          if (payResultQueue.TryDequeue(out PayResult result))
          {
            string payMannerName;
            E_MOBILE_PAY_TYPE backPayType;

            // The indexers below throw when Result or Status is missing. That lands in the outer
            // catch, which logs and ends this pass; items still queued wait for the next enqueue
            // to start a drain.
            Dictionary<string, object> payContent = JsonTool.ToDictionary(result.Data);
            string logInfo = result.Manner.ToString() + "支付结果,result:" + payContent["Result"]?.ToString() + ",status:" + payContent["Status"]?.ToString();
            // BackPayType is logged only for successful payments, and Message only when it is
            // present and not blank.
            if (CommonTool.ConvertToBool(payContent["Result"]) && Convert.ToInt32(payContent["Status"]) == (int)PayResultStatus.SUCCESS)
            {
              logInfo += ",BackPayType:" + payContent["BackPayType"]?.ToString();
            }
            if (payContent.ContainsKey("Message") && !object.Equals(null, payContent["Message"]) && !string.IsNullOrWhiteSpace(payContent["Message"].ToString()))
            {
              logInfo += ",Message:" + payContent["Message"]?.ToString();
            }
            Log.WriteLog(logInfo);
            // A truthy Result branches on Status: SUCCESS settles, QrCode and PAY_ING notify, and
            // anything else fails. A falsy Result fails unless the reply came from Supplement.
            if (CommonTool.ConvertToBool(payContent["Result"]))
            {
              if (Convert.ToInt32(payContent["Status"]) == (int)PayResultStatus.SUCCESS)
              {
                try
                {
                  // The same trade can arrive more than once, through the request reply, a poll
                  // and a pushed callback. Only the first one finds no OrderJieSuan row with this
                  // Memo3 and goes on; a cancelled or already recorded trade is reported as EXIST.
                  if (!CheckMobilePayForQuery(payContent["OutTradeNo"].ToString().Trim()))
                  {
                    OnFinishPay(payContent["OrderID"].ToString(), E_PAY_RESULT.EXIST, "");
                    continue;
                  }

                  // Success is reported, and polling stopped, before the settlement is written.
                  // Whether the settlement write succeeded is reported separately through
                  // PayMannerChangedEvent.
                  OnFinishPay(payContent["OrderID"].ToString(), E_PAY_RESULT.SUCCESS, "");
                  BaseCaiWuKeMu mobileCwkm = null;
                  if (payContent.ContainsKey("CwkmID") && !object.Equals(null, payContent["CwkmID"]))
                  {
                    // The cwkm sent in the reply is preferred. It is loaded through
                    // GetBaseCaiWuKeMu with true as the second argument.
                    mobileCwkm = BaseDataHandler.Instance.GetBaseCaiWuKeMu(payContent["CwkmID"].ToString(), true);//获取支付时使用的财务科目
                  }
                  // Without a usable BackPayType the payment is treated as ALIPAY, and the manner
                  // name stays the fixed default used for the sound message and the cwkm lookup.
                  payMannerName = "支付宝";
                  backPayType = E_MOBILE_PAY_TYPE.ALIPAY;
                  if (payContent.ContainsKey("BackPayType"))
                  {
                    // A numeric BackPayType replaces both the type and the manner name. The name
                    // becomes the enum member's name, so E_MOBILE_PAY_TYPE.WXPAY gives "WXPAY".
                    if (int.TryParse(payContent["BackPayType"].ToString(), out int backPayTypeValue))
                    {
                      backPayType = (E_MOBILE_PAY_TYPE)backPayTypeValue;
                      payMannerName = backPayType.ToString();//服务端返回支付类型名称
                    }
                    // If the reply's cwkm is missing or does not match the returned type, the
                    // special cwkm named after the manner is used instead. With no BackPayType
                    // key, the reply's cwkm is kept without this check.
                    if (mobileCwkm == null || !CheckMobilePayType(mobileCwkm, backPayType))
                    {
                      mobileCwkm = BaseDataHandler.Instance.GetSpecialCaiWuKeMu(payMannerName);//获取支付收款服务端返回值指定的财务科目
                    }
                  }
                  // With no cwkm at all the payment stays successful, but no settlement is added
                  // and a FAIL manner change is raised.
                  if (mobileCwkm == null)
                  {
                    OnPayMannerChanged(payContent["OrderID"].ToString(), E_MOBILE_PAY_MANNER_ADD_RESULT.FAIL, "未找到指定结算方式");
                    continue;
                  }
                  // True means either a settlement row or, when the order could not be used, an
                  // abnormal settlement was written.
                  if (AddMobileCWKM(payContent, mobileCwkm, backPayType))//添加结算方式
                  {
                    //播放支付成功声音
                    if (Settings.GetSystemConfig("IsPlaySoundWhenMobilePay", "0") == "1")
                    {
                      // Sounds run on separate tasks so the queue worker does not wait for
                      // playback. The TTS text uses the manner name and RequestMoney. Without TTS,
                      // ALIPAY plays one file and every other type plays the other.
                      if (Settings.GetSystemConfig("IsUseTTSSound", "0") == "1")//使用TTS语音提示
                      {
                        _ = Task.Factory.StartNew(() =>
                        {
                          TTSManager.Instance.Play(payMannerName + "成功收款" + Formatter.GetMoneyFormatter(Convert.ToDecimal(payContent["RequestMoney"])).ToString() + "元", true, 1);
                        });
                      }
                      else
                      {
                        _ = Task.Factory.StartNew(() =>
                        {
                          SoundManager.GetSoundPlayer().Play((backPayType == E_MOBILE_PAY_TYPE.ALIPAY ? "alipaySuccess.wav" : "wxpaySuccess.wav"), false);
                        });
                      }
                    }
                    // The receipt is printed only after the settlement step reports success; it
                    // gets the full reply dictionary.
                    PrintReceivingVoucher(payContent);
                    Log.WriteLog("成功添加付款方式【" + mobileCwkm.CWKMName + "】,金额:" + payContent["RequestMoney"]?.ToString() +
                        ",实收:" + payContent["ShiShouMoney"]?.ToString() +
                        ",优惠:" + payContent["YouMianMoney"]?.ToString());
                    Log.WriteOperationLog(E_LOG_SOURCE.CASHIER, "成功添加付款方式" + mobileCwkm.CWKMName +
                        ",金额:" + payContent["RequestMoney"]?.ToString() + ",实收:" + payContent["ShiShouMoney"]?.ToString() +
                        ",优惠:" + payContent["YouMianMoney"]?.ToString());
                  }
                  else
                  {
                    // Only logged here. Depending on which step failed, a FAIL manner change may
                    // already have been raised.
                    Log.WriteLog("【" + mobileCwkm.CWKMName + "】支付成功，添加付款方式失败");
                    Log.WriteOperationLog(E_LOG_SOURCE.CASHIER, "【" + mobileCwkm.CWKMName + "】支付成功，添加付款方式失败");
                  }
                }
                catch (Exception ex)
                {
                  // Any error while settling a successful payment turns into a FAIL finish event.
                  // If OrderID is missing, an empty order ID is reported.
                  OnFinishPay(payContent.ContainsKey("OrderID") && payContent["OrderID"] != null ? payContent["OrderID"].ToString() : "", E_PAY_RESULT.FAIL, ex.Message);
                  Log.WriteLog("MobilePay HandleReceivePayResult:\r\n" + ex.ToString());
                }
              }
              else if (Convert.ToInt32(payContent["Status"]) == (int)PayResultStatus.QrCode)
              {
                // Message is read without a null check, unlike the log code above.
                OnNotifyQrCode(payContent["OrderID"].ToString(), payContent["Message"].ToString());
              }
              else if (Convert.ToInt32(payContent["Status"]) == (int)PayResultStatus.PAY_ING)
              {
                // When BackPayType is missing or not numeric, ALIPAY is assumed, so the password
                // prompt is shown.
                E_MOBILE_PAY_TYPE backPayTypeValue = E_MOBILE_PAY_TYPE.ALIPAY;
                if (payContent.ContainsKey("BackPayType") && !object.Equals(null, payContent["BackPayType"])
                  && int.TryParse(payContent["BackPayType"].ToString(), out int value))
                {
                  backPayTypeValue = (E_MOBILE_PAY_TYPE)value;
                }
                // JD payments in progress raise no event and leave no log.
                if (backPayTypeValue != E_MOBILE_PAY_TYPE.JD)
                {
                  OnWaitPayPassword(payContent["OrderID"].ToString());
                  Log.WriteOperationLog(E_LOG_SOURCE.CASHIER, "手机支付等待输入密码");
                }
              }
              else
              {
                // A truthy Result with an unrecognised status is treated as a failure, and the
                // message is built as "status : message".
                OnFinishPay(payContent.ContainsKey("OrderID") && payContent["OrderID"] != null ? payContent["OrderID"].ToString() : "", E_PAY_RESULT.FAIL, payContent["Status"]?.ToString() + " : " + payContent["Message"]?.ToString());
                Log.WriteOperationLog(E_LOG_SOURCE.CASHIER, "手机支付失败，" + (payContent.ContainsKey("OrderID") ? "(" + payContent["OrderID"].ToString() + ")" : "") + payContent["Status"]?.ToString() + " : " + payContent["Message"]?.ToString());
              }
            }
            else
            {
              // A failed reply obtained through Supplement raises no event and writes no log. Any
              // other source reports FAIL and stops polling for the order.
              if (result.Manner != E_PAY_GET_MANNER.SUPPLEMENT)
              {
                OnFinishPay(payContent.ContainsKey("OrderID") && payContent["OrderID"] != null ? payContent["OrderID"].ToString() : "", E_PAY_RESULT.FAIL, payContent["Status"]?.ToString() + " : " + payContent["Message"]?.ToString());
                Log.WriteOperationLog(E_LOG_SOURCE.CASHIER, "手机支付失败，" + (payContent.ContainsKey("OrderID") && payContent["OrderID"] != null ? "(" + payContent["OrderID"].ToString() + ")" : "") + payContent["Status"]?.ToString() + " : " + payContent["Message"]?.ToString());
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        // Errors outside the success path, such as malformed JSON or missing keys, end the pass
        // and are only logged.
        Log.WriteLog("MobilePay HandleReceivePayResult():\r\n" + ex.ToString());
      }
      finally
      {
        // Clearing the flag in finally lets a later enqueue start a new drain even after an
        // exception.
        IsHandlingQueue = false;
      }
    }
    /// <summary>
    /// 打印生产收款小票
    /// </summary>
    /// <param name="data"></param>
    private static void PrintReceivingVoucher(Dictionary<string, object> data)
    {
      // A new PrintMethod is built for each receipt. The voucher is generated from the reply's
      // fields and then printed.
      PrintMethod printMethod1 = new PrintMethod();
      printMethod1.GenerateMobilePayVoucher(data);
      printMethod1.PrintIt();
    }
    /// <summary>
    /// 检查服务端返回的付款结果中的单号是否已经添加到付款结算中
    /// 当订单中存在超过服务端返回的付款单号数量的结算方式时，则当前返回的结果是需要查询结果
    /// 因为程序采用队列处理付款结果，一个结算方式可能会添加多次
    /// 这样可以避免出现2笔优惠卷消费时，请求支付一直返回第1笔的支付结果
    /// </summary>
    /// <param name="orderSN"></param>
    /// <returns></returns>
    private static bool CheckMobilePayForQuery(string orderSN)
    {
      // A cancelled trade counts as already handled.
      if (HasCancel(orderSN))
      {
        return false;
      }
      // The count matches Memo3 across all orders, not just this one. Memo3 is cast to varchar so
      // it can be compared as text.
      string sql = "SELECT COUNT(UID) as c FROM OrderJieSuan with(nolock) WHERE CAST(Memo3 AS varchar(255)) = '" + EscapeSql(orderSN) + "'";
      object obj = DataManager.Instance.ExecuteScalar(sql);
      // No result or a count of zero means the trade has not been recorded yet, so the caller may
      // add it.
      if (object.Equals(null, obj) || Convert.ToInt32(obj) <= 0)
      {
        return true;
      }
      return false;
    }
    /// <summary>
    /// 检查财务科目是否与服务端返回的支付类型匹配
    /// </summary>
    /// <param name="cwkm"></param>
    /// <param name="payType"></param>
    /// <returns></returns>
    private static bool CheckMobilePayType(BaseCaiWuKeMu cwkm, E_MOBILE_PAY_TYPE payType)
    {
      string mannerName = payType.ToString();//与server端配置的mannerName对应，不能修改
      // A cwkm without a type matches by its own name. Otherwise its type's Name must equal the
      // enum member's name.
      if (string.IsNullOrWhiteSpace(cwkm.CWKMTypeID))
      {
        return cwkm.CWKMName == mannerName;
      }
      var parentCwkm = BaseDataHandler.Instance.GetBaseCaiWuKeMuType(cwkm.CWKMTypeID);
      if (!object.Equals(null, parentCwkm) && parentCwkm.Name == mannerName)
      {
        return true;
      }
      return false;
    }
    /// <summary>
    /// 转义SQL字符串中的单引号
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    private static string EscapeSql(string value)
    {
      // Each single quote is doubled, for example O'Neil becomes O''Neil. Null is returned
      // unchanged.
      return value == null ? null : value.Replace("'", "''");
    }

    #region 添加、处理结算信息

    /// <summary>
    /// 添加手机支付的结算信息
    /// </summary>
    /// <param name="result"></param>
    /// <param name="mobileCwkm"></param>
    /// <param name="payType"></param>
    /// <returns></returns>
    private static bool AddMobileCWKM(Dictionary<string, object> result, BaseCaiWuKeMu mobileCwkm, E_MOBILE_PAY_TYPE payType)
    {
      // All three amounts are read from the reply and passed through GetMoneyFormatter. A missing
      // key throws, and the caller's catch turns that into a FAIL finish.
      decimal requestMoney = Formatter.GetMoneyFormatter(Convert.ToDecimal(result["RequestMoney"]));
      decimal shiShouMoney = Formatter.GetMoneyFormatter(Convert.ToDecimal(result["ShiShouMoney"]));
      decimal youMianMoney = Formatter.GetMoneyFormatter(Convert.ToDecimal(result["YouMianMoney"]));
      //开呗支付结算需关联到指定收款账户，更改为一个结算方式两条记录
      if ((payType == E_MOBILE_PAY_TYPE.ALIPAY && IsUseKouBeiPay()) || IsUseLianTuoFu(payType))
      {
        // Only in these modes is the related cwkm passed on, so only they can produce a second
        // discount row. Other modes settle the full RequestMoney as one row.
        var relatedCWKM = BaseDataHandler.Instance.GetRelatedCaiWuKeMu(mobileCwkm.UID);
        return AddMobileJieSuan(result["OrderID"].ToString(), mobileCwkm, result["OutTradeNo"].ToString().Trim(), shiShouMoney, youMianMoney, requestMoney, relatedCWKM);
      }
      else
      {
        return AddMobileJieSuan(result["OrderID"].ToString(), mobileCwkm, result["OutTradeNo"].ToString().Trim(), shiShouMoney, youMianMoney, requestMoney, null);
      }

    }
    /// <summary>
    /// 添加手机支付结算信息
    /// </summary>
    /// <param name="orderID"></param>
    /// <param name="mobileCwkm"></param>
    /// <param name="outTradeNo"></param>
    /// <param name="shiShouMoney"></param>
    /// <param name="youMianMoney"></param>
    /// <param name="totaltMoney"></param>
    /// <returns></returns>
    public static bool AddMobileJieSuan(string orderID, BaseCaiWuKeMu mobileCwkm, string outTradeNo, decimal shiShouMoney, decimal youMianMoney, decimal totaltMoney)
    {
      // This overload, used by Supplement, always looks up the related cwkm. For example, total
      // 100, ShiShouMoney 90 and youMian 10 with a related cwkm give a 90 payment row and a 10
      // discount row. Without a related cwkm, or with youMian 0, there is one row of 100.
      decimal shiShou = totaltMoney;//扣除优惠之前的实付
      var youHuiCWKM = BaseDataHandler.Instance.GetRelatedCaiWuKeMu(mobileCwkm.UID);
      if (youHuiCWKM != null && youMianMoney > 0)
      {
        shiShou = shiShouMoney;
      }
      // When the order entity cannot be loaded, the payment is stored as an abnormal settlement
      // instead of being dropped.
      OrderInfo orderInfo = QianTai.GetOrderInfoEntity(orderID);
      if (orderInfo == null)
      {
        return SetAbnormalPay(orderID, outTradeNo, mobileCwkm, youHuiCWKM, shiShou, youMianMoney);
      }

      return SetHasPaid(orderInfo, outTradeNo, mobileCwkm, youHuiCWKM, shiShou, youMianMoney);
    }
    /// <summary>
    /// 添加手机支付结算信息
    /// </summary>
    /// <param name="orderID"></param>
    /// <param name="mobileCwkm"></param>
    /// <param name="outTradeNo"></param>
    /// <param name="shiShouMoney"></param>
    /// <param name="youMianMoney"></param>
    /// <param name="youHuiCWKM"></param>
    /// <returns></returns>
    public static bool AddMobileJieSuan(string orderID, BaseCaiWuKeMu mobileCwkm, string outTradeNo, decimal shiShouMoney, decimal youMianMoney, decimal requestMoney, BaseCaiWuKeMu youHuiCWKM)
    {
      // The same amount rule as the other overload applies, with the discount cwkm supplied by the
      // caller: requestMoney is used unless a discount cwkm and a positive youMianMoney are both
      // present.
      decimal shiShou = requestMoney;//扣除优惠之前的实付
      if (youHuiCWKM != null && youMianMoney > 0)
      {
        shiShou = shiShouMoney;
      }
      OrderInfo orderInfo = QianTai.GetOrderInfoEntity(orderID);
      if (orderInfo == null)
      {
        return SetAbnormalPay(orderID, outTradeNo, mobileCwkm, youHuiCWKM, shiShou, youMianMoney);
      }

      return SetHasPaid(orderInfo, outTradeNo, mobileCwkm, youHuiCWKM, shiShou, youMianMoney);
    }
    /// <summary>
    /// 账单异常结算
    /// </summary>
    /// <param name="orderID"></param>
    /// <param name="outTradeNo"></param>
    /// <param name="mobileCwkm"></param>
    /// <param name="youHuiCWKM"></param>
    /// <param name="shiJiPayMoney"></param>
    /// <param name="youMianMoney"></param>
    /// <returns></returns>
    private static bool SetAbnormalPay(string orderID, string outTradeNo, BaseCaiWuKeMu mobileCwkm, BaseCaiWuKeMu youHuiCWKM, decimal shiJiPayMoney, decimal youMianMoney)
    {
      // The method returns false unless an abnormal row is actually inserted.
      bool IsAdd = false;
      string youHuiCwkmID = "";
      if (youHuiCWKM != null)
      {
        youHuiCwkmID = youHuiCWKM.UID;
      }

      //判断未结算的账单是否存在
      string sql = "SELECT count() AS c FROM OrderJieSuan WHERE CAST(Memo3 AS varchar(255)) = '" + EscapeSql(outTradeNo) + "' AND OrderID = '" + EscapeSql(orderID) + "'";
      // The trade is left alone if it already has a row in OrderJieSuan or HisOrderJieSuan for
      // this order, or in AbnormalSettlement as PayMark. Each case returns false and writes
      // nothing.
      if (Convert.ToInt32(DataManager.Instance.ExecuteScalar(sql)) > 0)
      {
        return IsAdd;
      }
      //判断已结账的账单是否存在
      sql = "SELECT count() AS c FROM HisOrderJieSuan WHERE CAST(Memo3 AS varchar(255)) = '" + EscapeSql(outTradeNo) + "' AND OrderID = '" + EscapeSql(orderID) + "'";
      if (Convert.ToInt32(DataManager.Instance.ExecuteScalar(sql)) > 0)
      {
        return IsAdd;
      }
      sql = "SELECT count() AS c FROM AbnormalSettlement WHERE PayMark = '" + EscapeSql(outTradeNo) + "'";
      if (Convert.ToInt32(DataManager.Instance.ExecuteScalar(sql)) > 0)
      {
        return IsAdd;
      }
      // This log line is written only when none of the three tables already has the trade.
      Log.WriteLog("MobilePay  SetAbnormalPay():账单未找到或已结算，orderID:" + orderID + ",付款方式：" + mobileCwkm.CWKMName + ",outTradeNo:" + outTradeNo + "r\n");

      //在异常结算表中添加
      if (AddAbnormalSettlement(orderID, mobileCwkm.UID, shiJiPayMoney, outTradeNo, youHuiCwkmID, youMianMoney))
      {
        // A local setting records that an abnormal settlement exists.
        Settings.SetLocalSettings("IsExistAbnormalSettlement", "1");
        Log.WriteOperationLog(E_LOG_SOURCE.CASHIER, "账单ID【" + orderID + "】【" + mobileCwkm.CWKMName + "】已添加异常结算，实收" + shiJiPayMoney.ToString() + ",优惠" + youMianMoney.ToString());
        Log.WriteLog("添加结算方式" + mobileCwkm.CWKMName + "失败，已添加异常结算");
        IsAdd = true;
      }
      return IsAdd;
    }
    /// <summary>
    /// 插入异常结算最新记录
    /// </summary>
    /// <param name="orderID"></param>
    /// <param name="cwkmID"></param>
    /// <param name="payMoney"></param>
    /// <param name="payMark"></param>
    /// <param name="relatedCWKMID"></param>
    /// <param name="youHuiMoney"></param>
    /// <returns></returns>
    private static bool AddAbnormalSettlement(string orderID, string cwkmID, decimal payMoney, string payMark, string relatedCWKMID, decimal youHuiMoney)
    {
      // The same timestamp is written as both AddTime and UpdateTime.
      string Time = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
      string sql = "";
      // Both forms insert only when no row with this PayMark exists. SQL Server uses an IF NOT
      // EXISTS block; the other engine uses INSERT ... SELECT with WHERE NOT EXISTS. An existing
      // PayMark gives an affected count of 0.
      if (DataManager.UsingSqlServer)
      {
        sql = " if not exists(SELECT * FROM AbnormalSettlement WHERE PayMark = '" + EscapeSql(payMark.Trim()) + "') ";
        sql += " begin ";
        // Memo1 holds the related cwkm ID (empty if none), Memo2 the discount amount as text, and
        // Status starts at 0.
        sql += " INSERT INTO AbnormalSettlement(UID, StoreID,CwkmID, PayMoney, RelatedOrderID, PayMark, Memo1, Memo2, Memo3, Status, AddTime, AddUser, UpdateTime,UpdateUser) " +
            " VALUES('" + CommonTool.GetGuid() + "'," + UserManager.CurrentStoreID + ",'" + cwkmID + "'," + payMoney.ToString() + ",'" + EscapeSql(orderID) + "','" + EscapeSql(payMark) + "','" +
            relatedCWKMID + "','" + youHuiMoney.ToString() + "','',0,'" + Time + "','" + UserManager.CurrentUserID + "','" +
            Time + "','" + UserManager.CurrentUserID + "')";
        sql += "  end ";
      }
      else
      {
        sql = "INSERT INTO AbnormalSettlement(UID, StoreID,CwkmID, PayMoney, RelatedOrderID, PayMark, Memo1, Memo2, Memo3, Status, AddTime, AddUser, UpdateTime,UpdateUser) " +
            " select '" + CommonTool.GetGuid() + "'," + UserManager.CurrentStoreID + ",'" + cwkmID + "'," + payMoney.ToString() + ",'" + EscapeSql(orderID) + "','" + EscapeSql(payMark) + "','" +
            relatedCWKMID + "','" + youHuiMoney.ToString() + "','',0,'" + Time + "','" + UserManager.CurrentUserID + "','" +
            Time + "','" + UserManager.CurrentUserID + "' ";
        sql += " where not exists (SELECT * FROM AbnormalSettlement WHERE PayMark = '" + EscapeSql(payMark.Trim()) + "')";
      }
      // Only a positive affected count raises the ABNORMAL manner change; a skipped insert is only
      // logged.
      int count = DataManager.Instance.ExecuteNonQueryWithInfluenceNumber(sql);
      if (count <= 0)
      {
        Log.WriteLog("MobilePay  AddAbnormalSettlement():未添加，orderID:" + orderID + ",付款方式：" + cwkmID + ",outTradeNo:" + payMark);
      }
      else
      {
        OnPayMannerChanged(orderID, E_MOBILE_PAY_MANNER_ADD_RESULT.ABNORMAL);
      }
      return count > 0;
    }
    /// <summary>
    /// 设置账单价已支付状态
    /// </summary>
    /// <param name="orderInfo"></param>
    /// <param name="outTradeNo"></param>
    /// <param name="mobileCwkm"></param>
    /// <param name="youHuiCWKM"></param>
    /// <param name="shiJiPayMoney"></param>
    /// <param name="youMianMoney"></param>
    /// <returns></returns>
    private static bool SetHasPaid(OrderInfo orderInfo, string outTradeNo, BaseCaiWuKeMu mobileCwkm, BaseCaiWuKeMu youHuiCWKM, decimal shiJiPayMoney, decimal youMianMoney)
    {
      try
      {
        List<string> insertedLsitSQL = new List<string>();
        // The run mode comes from a local setting, with "0" as the default.
        string runMode = Settings.GetLocalSetting<string>("runmode", "0");
        // In this mode a payment that exactly equals the order's deposit is stored only as a
        // StoreDeposit row, and the order's BAK4 gets the 'y' flag. Any other amount becomes a
        // normal settlement.
        if (string.Equals(Settings.GetSystemConfig("IsEnableSelfForDinner", "0"), "1"))
        {
          DepositResult depositResult = GetSqlForAddDeposit(orderInfo, outTradeNo, mobileCwkm);
          // A trade already recorded as a deposit stops here with false and nothing written.
          if (depositResult.IsRepeatOutTradeNo)
          {
            return false;
          }
          if (!string.IsNullOrWhiteSpace(depositResult.InsertSQL) && shiJiPayMoney == depositResult.Deposit)//一种支付二种收费
          {
            insertedLsitSQL.Add(depositResult.InsertSQL);
            //修改指定账单不自动打印收银小票
            string sql = "UPDATE OrderInfo SET BAK4 = (replace(BAK4,'y','') || 'y') WHERE UID = '" + orderInfo.UID + "'";
            // The BAK4 update removes every 'y' and then appends one, so the flag is present
            // exactly once. SQL Server joins strings with + and the other engine with ||.
            if (DataManager.UsingSqlServer)
            {
              sql = "UPDATE OrderInfo SET BAK4 = (replace(BAK4,'y','') + 'y') WHERE UID = '" + orderInfo.UID + "'";
            }
            insertedLsitSQL.Add(sql);
          }
          else
          {
            insertedLsitSQL = GetSqlForAddJieSuan(orderInfo, outTradeNo, mobileCwkm, youHuiCWKM, shiJiPayMoney, youMianMoney);
          }
        }
        else if (runMode == "21" || runMode == "25" ||
          (runMode == "9" && string.Equals(Settings.GetSystemConfig("IsEnableSelfForDinner", "0"), "2")))
        {
          // In these run modes only the amount above the deposit is settled. For example, 150 paid
          // against a 100 deposit gives a 50 settlement row plus the 100 deposit row. When the
          // amount does not exceed the deposit, only the deposit row is written.
          DepositResult depositResult = GetSqlForAddDeposit(orderInfo, outTradeNo, mobileCwkm);
          if (depositResult.IsRepeatOutTradeNo)
          {
            return false;
          }
          if (!string.IsNullOrWhiteSpace(depositResult.InsertSQL))
          {
            //输入服务费的账单，如果押金没结清，更改为结算成付款为押金的方式
            if (shiJiPayMoney - depositResult.Deposit > 0)
            {
              insertedLsitSQL = GetSqlForAddJieSuan(orderInfo, outTradeNo, mobileCwkm, youHuiCWKM, shiJiPayMoney - depositResult.Deposit, youMianMoney);
            }
            insertedLsitSQL.Add(depositResult.InsertSQL);
            //修改指定账单不自动打印收银小票
            string sql = "UPDATE OrderInfo SET BAK4 = (replace(BAK4,'y','') || 'y') WHERE UID = '" + orderInfo.UID + "'";
            if (DataManager.UsingSqlServer)
            {
              sql = "UPDATE OrderInfo SET BAK4 = (replace(BAK4,'y','') + 'y') WHERE UID = '" + orderInfo.UID + "'";
            }
            insertedLsitSQL.Add(sql);
          }
          else
          {
            insertedLsitSQL = GetSqlForAddJieSuan(orderInfo, outTradeNo, mobileCwkm, youHuiCWKM, shiJiPayMoney, youMianMoney);
          }
        }
        else
        {
          insertedLsitSQL = GetSqlForAddJieSuan(orderInfo, outTradeNo, mobileCwkm, youHuiCWKM, shiJiPayMoney, youMianMoney);
        }
        // An empty statement list, for example from an order with no rows to add, is reported as
        // failure.
        if (insertedLsitSQL.Count <= 0)
        {
          return false;
        }
        // An affected count of 0 still counts as success, because the NOT EXISTS guards may skip
        // an insert whose trade is already recorded.
        int count = DataManager.Instance.ExecuteBatchWithInfluenceNumber(insertedLsitSQL);

        if (count < 0)
        {
          Log.WriteLog("MobilePay  SetHasPaid():未添加，orderID:" + orderInfo.UID + ",付款方式：" + mobileCwkm.CWKMName + ",outTradeNo:" + outTradeNo);
        }
        bool result = count >= 0;
        if (!result)
        {
          //结算方法已经添加，只是在检查是否添加的步骤上回复错误结果
          string sql = "SELECT count() AS c FROM OrderJieSuan with(nolock) WHERE CAST(Memo3 AS varchar(255)) = '" + EscapeSql(outTradeNo) + "' AND OrderID = '" + orderInfo.UID + "'";
          // After a failed batch, a row with this trade and order means the insert did go through,
          // so the result is success. Otherwise the payment falls back to an abnormal settlement.
          if (Convert.ToInt32(DataManager.Instance.ExecuteScalar(sql)) <= 0)
          {
            // The discount amount is kept only when a discount cwkm exists.
            bool hasYouHui = youHuiCWKM != null && youMianMoney > 0;
            result = SetAbnormalPay(orderInfo.UID, outTradeNo, mobileCwkm, youHuiCWKM, shiJiPayMoney, hasYouHui ? youMianMoney : 0);
          }
          else
          {
            result = true;
          }
        }
        else
        {
          // The SUCCESS manner change is raised only when the batch itself did not fail. The
          // fallback path raises its own events.
          OnPayMannerChanged(orderInfo.UID, E_MOBILE_PAY_MANNER_ADD_RESULT.SUCCESS);
        }
        return result;
      }
      catch (Exception ex)
      {
        // Any exception while building or running the statements raises FAIL with its message and
        // returns false.
        OnPayMannerChanged(orderInfo.UID, E_MOBILE_PAY_MANNER_ADD_RESULT.FAIL, ex.Message);
        Log.WriteLog("MobilePay  SetHasPaid():添加结算方式【" + mobileCwkm.CWKMName + "】失败\r\n" + ex.ToString());
        return false;
      }
    }
    /// <summary>
    /// 获取添加结算的SQL
    /// </summary>
    /// <param name="orderInfo"></param>
    /// <param name="outTradeNo"></param>
    /// <param name="mobileCwkm"></param>
    /// <param name="youHuiCWKM"></param>
    /// <param name="shiJiPayMoney"></param>
    /// <param name="youMianMoney"></param>
    /// <returns></returns>
    private static List<string> GetSqlForAddJieSuan(OrderInfo orderInfo, string outTradeNo, BaseCaiWuKeMu mobileCwkm, BaseCaiWuKeMu youHuiCWKM, decimal shiJiPayMoney, decimal youMianMoney)
    {
      string Time = System.DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
      // The main row's Memo1 stores the discount row's UID (empty when there is no discount),
      // which links the two rows.
      string orderJieSuanUId = CommonTool.GetGuid();
      string orderJieSuanUIdYouHui = "";
      if (youHuiCWKM != null && youMianMoney > 0)
      {
        orderJieSuanUIdYouHui = CommonTool.GetGuid();
      }
      // The rows are numbered after the current maximum for the order. For example, a maximum of 2
      // makes the payment row 3 and the discount row 4.
      int jiesuanOrder = QianTai.GetMaxJieSuanOrder(orderInfo.UID) + 1;
      string sql;
      List<string> insertedList = new List<string>();
      // On SQL Server both inserts sit in one IF NOT EXISTS block keyed on Memo3, so an existing
      // trade writes neither row.
      if (DataManager.UsingSqlServer)
      {
        sql = " if not exists(SELECT * FROM OrderJieSuan WHERE CAST(Memo3 AS varchar(255)) = '" + EscapeSql(outTradeNo) + "') ";
        sql += " begin ";
        // The payment row has ShouDaoMoney and ShiShouMoney both set to the paid amount,
        // ZhaoLingMoney 0, JieSuanType 16, Memo2 '1', and Memo3 set to the trade number.
        sql += "  INSERT INTO OrderJieSuan(UID, StoreID, OrderID, OrderCode, CWKMID, CWKMName, ShouDaoMoney, ZhaoLingMoney, ShiShouMoney, JieSuanType, JieSuanDesc, JieSuanOrder, IsValid, Memo1,Memo2, Memo3, AddUser, AddTime, UpdateUser, UpdateTime) " +
              " VALUES ('" + orderJieSuanUId + "'," + UserManager.CurrentStoreID + ",'" + orderInfo.UID + "','" + orderInfo.OrderCode + "','" + mobileCwkm.UID + "','" + mobileCwkm.CWKMName + "'," +
              shiJiPayMoney.ToString() + ",0," + shiJiPayMoney.ToString() + ",16,''," + jiesuanOrder + ",1,'" + orderJieSuanUIdYouHui + "','1','" + EscapeSql(outTradeNo) + "','" + UserManager.CurrentUserID + "','" + Time + "','" + UserManager.CurrentUserID + "','" + Time + "')";
        if (orderJieSuanUIdYouHui != "")
        {
          // The discount row has JieSuanType 0, Memo2 '0' and an empty Memo3, so the Memo3
          // duplicate checks never match it.
          sql += "  INSERT INTO OrderJieSuan(UID, StoreID, OrderID, OrderCode, CWKMID, CWKMName, ShouDaoMoney, ZhaoLingMoney, ShiShouMoney, JieSuanType, JieSuanDesc, JieSuanOrder, IsValid, Memo1,Memo2, Memo3, AddUser, AddTime, UpdateUser, UpdateTime) " +
              " VALUES ('" + orderJieSuanUIdYouHui + "'," + UserManager.CurrentStoreID + ",'" + orderInfo.UID + "','" + orderInfo.OrderCode + "','" + youHuiCWKM.UID + "','" + youHuiCWKM.CWKMName + "'," +
             youMianMoney.ToString() + ",0," + youMianMoney.ToString() + ",0,''," + (jiesuanOrder + 1) + ",1,'','0','','" + UserManager.CurrentUserID + "','" + Time + "','" + UserManager.CurrentUserID + "','" + Time + "')";
        }
        sql += "  end ";
        insertedList.Add(sql);
      }
      else
      {
        sql = "INSERT INTO OrderJieSuan(UID, StoreID, OrderID, OrderCode, CWKMID, CWKMName, ShouDaoMoney, ZhaoLingMoney, ShiShouMoney, JieSuanType, JieSuanDesc, JieSuanOrder, IsValid, Memo1,Memo2, Memo3, AddUser, AddTime, UpdateUser, UpdateTime) " +
                  " select '" + orderJieSuanUId + "'," + UserManager.CurrentStoreID + ",'" + orderInfo.UID + "','" + orderInfo.OrderCode + "','" + mobileCwkm.UID + "','" + mobileCwkm.CWKMName + "'," +
                  shiJiPayMoney.ToString() + ",0," + shiJiPayMoney.ToString() + ",16,''," + jiesuanOrder + ",1,'" + orderJieSuanUIdYouHui + "','1','" + EscapeSql(outTradeNo) + "','" + UserManager.CurrentUserID + "','" + Time + "','" + UserManager.CurrentUserID + "','" + Time + "' ";
        // On the other engine the payment row has its own Memo3 guard.
        sql += " where not exists (SELECT * FROM OrderJieSuan WHERE CAST(Memo3 AS varchar(255)) = '" + EscapeSql(outTradeNo) + "')";
        insertedList.Add(sql);
        if (!string.IsNullOrWhiteSpace(orderJieSuanUIdYouHui))
        {
          sql = "INSERT INTO OrderJieSuan(UID, StoreID, OrderID, OrderCode, CWKMID, CWKMName, ShouDaoMoney, ZhaoLingMoney, ShiShouMoney, JieSuanType, JieSuanDesc, JieSuanOrder, IsValid, Memo1,Memo2, Memo3, AddUser, AddTime, UpdateUser, UpdateTime) " +
                  " select '" + orderJieSuanUIdYouHui + "'," + UserManager.CurrentStoreID + ",'" + orderInfo.UID + "','" + orderInfo.OrderCode + "','" + youHuiCWKM.UID + "','" + youHuiCWKM.CWKMName + "'," +
                  youMianMoney.ToString() + ",0," + youMianMoney.ToString() + ",0,''," + (jiesuanOrder + 1) + ",1,'','0','','" + UserManager.CurrentUserID + "','" + Time + "','" + UserManager.CurrentUserID + "','" + Time + "' ";
          // The discount row is written only if the payment row's UID exists, so a skipped payment
          // row also skips its discount row.
          sql += " where exists (SELECT * FROM OrderJieSuan WHERE UID = '" + orderJieSuanUId + "')";
          insertedList.Add(sql);
        }
      }
      return insertedList;

    }
    /// <summary>
    /// 获取添加押金的SQL
    /// </summary>
    /// <param name="orderInfo"></param>
    /// <param name="outTradeNo"></param>
    /// <param name="mobileCwkm"></param>
    /// <returns></returns>
    private static DepositResult GetSqlForAddDeposit(OrderInfo orderInfo, string outTradeNo, BaseCaiWuKeMu mobileCwkm)
    {
      // The defaults mean no SQL, zero deposit and not a repeat. Callers then fall back to a
      // normal settlement.
      DepositResult result = new DepositResult();
      //检查交易号是否添加过押金
      string sql = "SELECT count() AS c FROM StoreDeposit with(nolock) WHERE CAST(SettlementMark AS varchar(255)) = '" + EscapeSql(outTradeNo) + "' ";
      // The trade number is matched against SettlementMark; a match marks the call as a repeat.
      if (Convert.ToInt32(DataManager.Instance.ExecuteScalar(sql)) > 0)
      {
        result.IsRepeatOutTradeNo = true;
        return result;
      }
      sql = "select count() AS c from StoreDeposit with(nolock) where OrderID='" + orderInfo.UID + "'";
      // An order that already has a deposit row gets no second one, and the payment is settled
      // normally.
      if (Convert.ToInt32(DataManager.Instance.ExecuteScalar(sql)) > 0)
      {
        return result;
      }
      List<StoreDepositInfo> list = EntityTool.GetEntityList<StoreDepositInfo>("OrderID='" + orderInfo.UID + "'");
      if (list.Count > 0)
      {
        string Time = System.DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
        string uid = CommonTool.GetGuid();
        // DepositID is 14 digits of local time followed by a random number from 1000 to 9998,
        // seeded with the current millisecond.
        string depositID = System.DateTime.Now.ToString("yyyyMMddHHmmss") + (new Random((int)DateTime.Now.Millisecond).Next(1000, 9999).ToString());
        var depositInfo = list.First();
        // Only a positive PayMoney on the first matching entity produces deposit SQL.
        if (depositInfo.PayMoney > 0)
        {
          result.InsertSQL = "INSERT INTO StoreDeposit " +
              "(UID,StoreID,OrderID,OrderCode,DepositID,PayMoney,CWKMUID,CWKMName,BackMoney,ZhuoTai,AddUser,AddTime,UpdateUser,UpdateTime,SettlementMark,GroupID)" +
              "VALUES ('" + uid + "','" + UserManager.CurrentStoreID + "','" + orderInfo.UID + "','" + orderInfo.OrderCode + "','" + depositID +
              "'," + depositInfo.PayMoney + ",'" + mobileCwkm.UID + "','" + mobileCwkm.CWKMName + "'," + 0 + ",'" + QianTai.GetZhuoTaiNames(orderInfo.UID)
              + "','" + UserManager.CurrentUserID + "','" + Time + "','" + UserManager.CurrentUserID + "','" + Time + "','" + EscapeSql(outTradeNo) + "','" + UserManager.CurrentGroupID + "')";
          // The deposit amount comes from the entity, not from the payment. The deposit voucher is
          // printed here, when the SQL is built, before the caller runs it.
          result.Deposit = depositInfo.PayMoney;
          PrintMethod printMethod = new PrintMethod();
          printMethod.GenerateDepositDanJu(QianTai.GetZhuoTaiNames(orderInfo.UID), mobileCwkm.CWKMName, Formatter.GetMoneyFormatter(depositInfo.PayMoney).ToString(), orderInfo.OrderCode, depositID);
          printMethod.PrintIt();
        }
      }
      return result;
    }
    #endregion

    /// <summary>
    /// 执行补录支付收费同步操作
    /// </summary>
    /// <param name="orderID"></param>
    /// <returns></returns>
    public static HandleResult Supplement(string orderID)
    {
      HandleResult result = new HandleResult();
      // Fetches every payment record the pay center holds for the order, with a 20000 timeout and
      // a retry argument of 3.
      HandleResult<string> listResult = WebTool.TryGetHttpResult<string>(Settings.PayCenterUrl + "/AjaxHandler.ashx?methodName=TList&StoreID=" + UserManager.CurrentStoreID + "&OrderID=" + orderID, true, 20000, 3);
      if (!listResult.CompleteSuccess)
      {
        result.SetFail(listResult.Message);
      }
      else
      {
        // Drops the first and last character of the reply, the wrapper around the JSON array,
        // before deserializing.
        var query = JsonTool.Deserialize<List<Dictionary<string, object>>>(listResult.Data.Substring(1, listResult.Data.Length - 2));
        if (query.Count <= 0)
        {
          result.SetFail("未查询到支付记录！");
        }
        else
        {
          // The order's settlements are loaded once, so rows added while this loop runs are not
          // seen by later records.
          List<OrderJieSuan> orderJieSuans = BusinessHandler.Instance.GetOrderJieSuanList(orderID);
          bool hasFinished = false;
          foreach (var payRecord in query)
          {
            int status = Convert.ToInt32(payRecord["Status"]);
            if (status == (int)PayResultStatus.SUCCESS)
            {
              // A successful record counts as already present if its OutTradeNo matches a
              // settlement's Memo3, or else a deposit's SettlementMark for the order.
              bool fillHasSuccess = orderJieSuans.Where(o => string.Equals(o.Memo3, payRecord["OutTradeNo"].ToString())).Count() > 0;
              if (!fillHasSuccess)
              {
                //补录里面找不到，查询押金表
                fillHasSuccess = EntityTool.ToDictionaryList("select UID,SettlementMark from StoreDeposit where OrderID='" + EscapeSql(orderID) + "'")
                .Where(o => string.Equals(o["SettlementMark"].ToString(), payRecord["OutTradeNo"].ToString())).Count() > 0;
              }
              if (!fillHasSuccess)
              {
                // A pay type with no mapped cwkm ends the whole supplement with a failure, even if
                // earlier records in the list were already added.
                var payMannerInfo = GetCaiWuKeMu((E_MOBILE_PAY_TYPE)Convert.ToInt32(payRecord["PayType"]));
                if (payMannerInfo == null)
                {
                  result.SetFail("未找到付款方式");
                  return result;
                }

                // Uses the overload that looks up the related cwkm itself. Amounts come from
                // ShiShouMoney, YouHuiMoney and TotalMoney.
                if (AddMobileJieSuan(orderID, payMannerInfo, payRecord["OutTradeNo"].ToString(),
                  Formatter.GetMoneyFormatter(Convert.ToDecimal(payRecord["ShiShouMoney"])), Formatter.GetMoneyFormatter(Convert.ToDecimal(payRecord["YouHuiMoney"])),
                  Formatter.GetMoneyFormatter(Convert.ToDecimal(payRecord["TotalMoney"]))))
                {
                  hasFinished = true;
                }
              }
            }
            else if (status == (int)PayResultStatus.WAIT_PAY || status == (int)PayResultStatus.PAY_ING || status == (int)PayResultStatus.QrCode)
            {
              // Pending records count as handled. Their current state is fetched and queued with
              // the SUPPLEMENT tag, so a failed answer is ignored by the worker.
              hasFinished = true;
              HandleResult<string> recResult = new MobilePayManner().Supplement<string>(payRecord["OutTradeNo"].ToString());
              if (recResult.CompleteSuccess)
              {
                AddPayResultQueue(recResult.Data.Substring(1, recResult.Data.Length - 2), E_PAY_GET_MANNER.SUPPLEMENT);
              }
            }
          }
          // The call fails when nothing was added and nothing was pending. For example, a list
          // whose successful records are all already present gives the not-found message.
          if (!hasFinished)
          {
            result.SetFail("未查询到支付成功的记录！");
          }
          else
          {
            result.CompleteSuccess = true;
          }
        }
      }

      return result;
    }
    /// <summary>
    /// 是否使用开呗支付
    /// </summary>
    /// <returns></returns>
    private static bool IsUseKouBeiPay()
    {
      // Read from local params; only the exact text "1" turns it on.
      return Settings.GetLocalParamValue("UseKouBeiPay", "0") == "1";
    }
    /// <summary>
    /// 使用联拓富支付，用到联拓富开通的支付宝或微信账户，需要结算商户指定结算账户
    /// </summary>
    /// <param name="payType"></param>
    /// <returns></returns>
    private static bool IsUseLianTuoFu(E_MOBILE_PAY_TYPE payType)
    {
      // True for ALIPAY when UseLianTuoFu is "1", for WXPAY when UseLianTuoFuWX is "1", and always
      // for LIANTUOFU.
      return ((Settings.GetLocalParamValue("UseLianTuoFu", "0") == "1") && payType == E_MOBILE_PAY_TYPE.ALIPAY) ||
        ((Settings.GetLocalParamValue("UseLianTuoFuWX", "0") == "1") && payType == E_MOBILE_PAY_TYPE.WXPAY) ||
        payType == E_MOBILE_PAY_TYPE.LIANTUOFU;
    }
    /// <summary>
    /// 获取服务端返回的支付类型对应的财务科目
    /// </summary>
    /// <param name="payType"></param>
    /// <returns></returns>
    public static BaseCaiWuKeMu GetCaiWuKeMu(E_MOBILE_PAY_TYPE payType)
    {
      BaseCaiWuKeMu cwkm = null;
      // Four pay types map to fixed special cwkm names. Any other type returns null, which
      // Supplement reports as a missing payment manner.
      switch (payType)
      {
        case E_MOBILE_PAY_TYPE.ALIPAY:
          cwkm = BaseDataHandler.Instance.GetSpecialCaiWuKeMu("支付宝");
          break;
        case E_MOBILE_PAY_TYPE.WXPAY:
          cwkm = BaseDataHandler.Instance.GetSpecialCaiWuKeMu("微支付");
          break;
        case E_MOBILE_PAY_TYPE.UNION:
          cwkm = BaseDataHandler.Instance.GetSpecialCaiWuKeMu("银联支付");
          break;
        case E_MOBILE_PAY_TYPE.JD:
          cwkm = BaseDataHandler.Instance.GetSpecialCaiWuKeMu("京东支付");
          break;
        default:
          return null;
      }
      return cwkm;
    }

    /// <summary>
    /// 待处理的支付结果
    /// </summary>
    private class PayResult
    {
      /// <summary>
      /// Data is the raw reply text and Manner records where it came from, which the worker uses
      /// for logging and for how it treats failures.
      /// </summary>
      public PayResult(string data, E_PAY_GET_MANNER manner)
      {
        this.Data = data;
        this.Manner = manner;
      }
      public string Data { get; set; }
      public E_PAY_GET_MANNER Manner { get; set; }
      public bool IsEnd { get; set; }
    }
    /// <summary>
    /// 添加押金的结果
    /// </summary>
    private class DepositResult
    {
      /// <summary>
      /// InsertSQL is null when no deposit should be added, Deposit is the amount that SQL would
      /// store, and IsRepeatOutTradeNo marks a trade already recorded as a deposit.
      /// </summary>
      public string InsertSQL { get; set; }
      public decimal Deposit { get; set; }
      public bool IsRepeatOutTradeNo { get; set; }
    }
  }
}
