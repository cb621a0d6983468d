/*
 * Sends signed JSON requests to a remote coupon service for three jobs: QR-code consumption,
 * member-card consumption refunds, and syncing a member-card payment result. Each method takes the
 * device number from the current store ID and builds a transaction sequence and a yyyyMMddHHmmss
 * time from DateTime.Now. It then validates its inputs, signs the parameters with the shared key
 * via Unit256.SHA256, and posts the JSON to a path under sendrl. Failures from the request step
 * onward come back as a HandleResult rather than an exception. When consumption answers with a
 * member-card code, CodeConsume charges the card through the member system and then reports the
 * outcome with CardPayOrder.
 */
using System;
using System.Web;
using Com.Dalvedex.Common;
using Newtonsoft.Json;
namespace Com.Dalvedex.Business.API
{
    //JingQiao 金桥api
    public class JingQiao
    {
        /// <summary>
        /// Base address shared by all three methods; each appends its own relative path such as
        /// "clientApi/qrcode/codeConsume" to it.
        /// </summary>
        public static string sendrl = "https://coupon.smartjq.cn//";
        /// <summary>
        /// Appended last as "&amp;key=" to every signature string, so it must equal the key
        /// configured on the remote side or every request's signature will differ from the one the
        /// service computes.
        /// </summary>
        public static string key = "YOUR_SIGN_KEY";//环境签名key（跟AGENT平台配置一致）





        /// <summary>
        /// 生成N位数的随机数
        /// </summary>
        /// <param name="length"></param>
        /// <returns></returns>
        public static string code(int length)
        {
            // Builds the string one digit at a time, so length 3 gives a three-digit string such
            // as "527".
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            for (int i = 0; i < length; i++)
            {
                // A new Random is seeded from a fresh Guid hash on every pass, so digits produced
                // in a tight loop do not repeat the same seed.
                Random ram = new Random(Guid.NewGuid().GetHashCode());
                // Next(1, 9) excludes the upper bound, so each appended digit is between 1 and 8.
                builder.Append(ram.Next(1, 9));
            }
            return builder.ToString();

        }

        /// <summary>
        /// api论坛：https://www.smartjq.cn/forum.php?mod=forumdisplay&fid=95
        /// 操作流程：COUPON官网，整合方参与，创建应用，配置应用可以换取22位的appid和32位的密钥key，然后请求接口如下：
        /// 1、交易请求：扫码消费接口 codeConsume，若是会员卡，可换取17位的cardNo会员卡号
        /// 2、交易撤销：会员卡消费撤销接口 cardConsumeRefund
        /// 3、下发会员卡支付结果：对于有上述会员卡支付的交易，请整合方调用【会员卡支付记录更新】同步至J&Q会员系统。（只适用于会员卡支付的交易，orderId对应的是原消费交易返回的orderId）
        /// </summary>
        /// <param name="cardNo"></param>
        /// <param name="txnAmt">总额，以分为单位</param>
        /// <param name="orderID">外部平台订单号</param>
        /// <param name="orderMoeny">会员卡支付的金额,以分为单位</param>
        /// <returns></returns>
        public static HandleResult CodeConsume(string cardNo, double txnAmt, string orderID, string orderMoeny)
        {
            // The store ID doubles as the device number and goes into both the signature and the
            // request body.
            string deviceId = UserManager.CurrentStoreID.ToString();//设备号             



            var now = DateTime.Now;
            // Day, hour, minute and second only; for example the 5th at 09:07:03 gives "05090703",
            // which becomes the tail of the sequence number.
            string orderDay = string.Format("{0:ddHHmmss}", now);
            // The sequence is one random digit, State.RandomCode(2), the eight-character time
            // part, then one more random digit, so two requests in the same second differ only by
            // their random parts.
            string txnSeq = code(1) + State.RandomCode(2) + orderDay + code(1); //4位流水号不够用
            // The same instant feeds both the sequence and txnTime, so the two always agree to the
            // second.
            string txnTime = string.Format("{0:yyyyMMddHHmmss}", now); //交易时间

            // These validation failures return ResultCode 1, whereas remote and exception failures
            // further down return -1, letting callers tell a local input problem from a failed
            // call.
            if (string.IsNullOrEmpty(cardNo))
            {
                return new HandleResult()
                {
                    ResultCode = 1,
                    Message = "二维码字符串为空",
                    Data = "二维码字符串为空"
                };
            }
            if (string.IsNullOrEmpty(deviceId))
            {
                return new HandleResult()
                {
                    ResultCode = 1,
                    Message = "设备编号为空",
                    Data = "设备编号为空"
                };
            }
            if (string.IsNullOrEmpty(txnSeq))
            {
                return new HandleResult()
                {
                    ResultCode = 1,
                    Message = "请求交易流水号为空",
                    Data = "请求交易流水号为空"
                };
            }
            if (string.IsNullOrEmpty(txnTime))
            {
                return new HandleResult()
                {
                    ResultCode = 1,
                    Message = "请求交易时间为空",
                    Data = "请求交易时间为空"
                };
            }
            if (string.IsNullOrEmpty(key))
            {
                return new HandleResult()
                {
                    ResultCode = 1,
                    Message = "环境签名key为空",
                    Data = "环境签名key为空"
                };
            }
            // The signature string lists parameters in ascending name order (cardNo, deviceId,
            // txnAmt, txnSeq, txnTime) and then the key; txnAmt is a double, so 1000 is written as
            // "1000" with no decimals.
            try
            {
                //加入签名
                string sign = (Unit256.SHA256("cardNo=" + cardNo + "&deviceId=" + deviceId + "&txnAmt=" + txnAmt + "&txnSeq=" + txnSeq + "&txnTime=" + txnTime + "&key=" + key));
                // Property names on the request class are the JSON field names sent to the
                // service, so the values set here must match those put into the signature.
                var requset = new RequestCodeConsume();
                requset.sign = sign;
                requset.cardNo = cardNo;
                requset.deviceId = deviceId;
                requset.txnAmt = txnAmt;
                requset.txnSeq = txnSeq;
                requset.txnTime = txnTime;

                // sendrl already ends with slashes, so the joined address contains a double slash
                // before "clientApi".
                string url = sendrl + "clientApi/qrcode/codeConsume";

                var jsonData = JsonTool.Serialize(requset);
                // The false argument and JSON content type are shared by all three calls to the
                // coupon service; result.Result reports whether the HTTP call itself produced a
                // usable reply.
                var result = WebTool.PostHttp(url, jsonData, false, "", "application/json;charset=UTF-8");
                if (result.Result)
                {
                    // A body that cannot be parsed throws here and ends in the catch block as a -1
                    // result.
                    var resultJson = JsonTool.Deserialize<RespondCodeConsume>(result.Value.ToString());//返回实体转成字符串
                    // Both the two-digit and one-digit forms of success are accepted for
                    // consumption, unlike Refund and CardPayOrder, which accept only "00".
                    if (Object.Equals("00", resultJson.respCode) || Object.Equals("0", resultJson.respCode))
                    {
                        return new HandleResult()
                        {
                            ResultCode = 0,
                            Message = "成功",
                            Data = resultJson
                        };
                    }
                    else if (Object.Equals("01", resultJson.respCode) || Object.Equals("1", resultJson.respCode))
                    {  //会员卡支付（按会员卡支付的方式进行支付。会员卡支付后情返回成功或非余额不足的失败，则会员系统生成订单和明细已生成消费记录，已返回cardNo和orderId，以便撤销时使用）
                        // Member-card branch: the service has recognised a member card and
                        // returned cardNo and orderId, and the actual charge is made against the
                        // member system.
                        cardReq model = new cardReq();
                        model.cardNo = resultJson.cardNo;
                        // txnAmt is in cents, so 1234 becomes 12.34 and is sent as the string
                        // "12.34".
                        model.payMoney = (txnAmt / 100.0).ToString(); // 支付金额
                        model.orderId = orderID;             //系统主键id
                        // A new GUID for every call serves as the repeat-payment guard value the
                        // member system receives.
                        model.avoideRepeatNum = CommonTool.GetGuid();       //系統唯一id
                        model.orderMoeny = orderMoeny;     //订单的总金额
                        string obj = JsonTool.Serialize(model);//转换成JSON数据格式
                        // The serialized model is RSA-encrypted and passed as the params query
                        // value; the POST body itself is empty.
                        string sendurl = Settings.MemberUrl + "/AjaxHandler.ashx?methodName=CardPay&params=" + EncryptorManager.RSAEncrypt(obj);
                        // Unlike the first call, Result is not checked before reading Value, so a
                        // failed request surfaces through the catch block.
                        string resultString = WebTool.PostHttp(sendurl, "", true, "", "application/json;charset=UTF-8").Value.ToString();//执行会员卡的支付   

                        // The member system answers in the same HandleResult shape that this class
                        // returns.
                        HandleResult order_result = JsonTool.Deserialize<HandleResult>(resultString);//返回实体转成字符串
                        // ResultCode 0 from the member system means the card was charged.
                        if (order_result.ResultCode == 0)
                        {
                            // Reports status 1 using the coupon service's orderId, not the
                            // caller's orderID; the HandleResult from CardPayOrder is not
                            // examined, so a failed sync does not change what is returned here.
                            CardPayOrder(resultJson.cardNo, txnAmt, resultJson.orderId, double.Parse("1"));
                            // Success here is returned as ResultCode 1 carrying the member
                            // system's message and data, so callers must treat 1 from this path
                            // differently from the validation failures above.
                            return new HandleResult()
                            {
                                ResultCode = 1,
                                Message = order_result.Message,
                                Data = order_result.Data
                            };
                        }
                        else
                        {
                            // A failed card charge is still reported to the coupon service, with
                            // status 0.
                            CardPayOrder(resultJson.cardNo, txnAmt, resultJson.orderId, double.Parse("0"));
                            return new HandleResult()
                            {
                                ResultCode = -1,
                                Message = order_result.Message,
                                Data = ""
                            };
                        }
                    }
                    else
                    {

                        // Any other response code is turned into readable text by State.backState
                        // and returned as -1.
                        string strMsg = State.backState(resultJson.respCode); //返回消费失败的错误消息                            
                        return new HandleResult()
                        {
                            ResultCode = -1,
                            Message = strMsg,
                            Data = strMsg
                        };
                    }
                }
                else
                {
                    // Reached when the HTTP call to the coupon service did not succeed.
                    return new HandleResult()
                    {
                        ResultCode = -1,
                        Message = "金桥会员消费信息返回不正确",
                        Data = ""
                    };
                }
            }
            catch (Exception exp)
            {
                // Exceptions from signing, serialization, posting or parsing are folded into the
                // message rather than rethrown.
                return new HandleResult()
                {
                    ResultCode = -1,
                    Message = "金桥会员消费失败 " + exp.Message,
                    Data = ""
                };
            }
        }

        /// <summary>
        /// Refunds an earlier consumption identified by its sequence number and time; refundAmt is
        /// a decimal amount in yuan as text, converted to cents below. Every failure returns
        /// ResultCode 1.
        /// </summary>
        public static HandleResult Refund(string oriTxnSeq, string oriTxnTime, string refundAmt)
        {

            string deviceId = UserManager.CurrentStoreID.ToString();//设备号             
            var now = DateTime.Now;
            string orderDay = string.Format("{0:ddHHmmss}", now);
            // A four-character random prefix plus the eight-character time part, so the layout
            // differs from the consumption sequence.
            string txnSeq = State.RandomCode(4) + orderDay; //4位流水号不够用
            string txnTime = string.Format("{0:yyyyMMddHHmmss}", now); //交易时间         

            if (string.IsNullOrEmpty(deviceId))
            {
                return new HandleResult()
                {
                    ResultCode = 1,
                    Message = "设备编号为空",
                    Data = "设备编号为空"
                };
            }
            if (string.IsNullOrEmpty(oriTxnSeq))
            {
                return new HandleResult()
                {
                    ResultCode = 1,
                    Message = "原交易流水号为空",
                    Data = "原交易流水号为空"
                };
            }
            if (string.IsNullOrEmpty(oriTxnTime))
            {
                return new HandleResult()
                {
                    ResultCode = 1,
                    Message = "原交易请求时间为空",
                    Data = "原交易请求时间为空"
                };
            }
            // A text that does not parse returns the same error as a zero amount.
            double double_Refund = 0;
            if (Double.TryParse(refundAmt, out double_Refund))
            {
                // Converts yuan to whole cents: "12.34" gives 1234, while "0.004" gives 0.4, which
                // rounds to 0 and is rejected by the check below.
                double_Refund = Math.Round(double.Parse(refundAmt) * 100);
                if (double_Refund == 0)
                {
                    return new HandleResult()
                    {
                        ResultCode = 1,
                        Message = "请输入正确的退款金额",
                        Data = "请输入正确的退款金额"
                    };
                }
            }
            else
            {
                return new HandleResult()
                {
                    ResultCode = 1,
                    Message = "请输入正确的退款金额",
                    Data = "请输入正确的退款金额"
                };
            }
            if (string.IsNullOrEmpty(txnSeq))
            {
                return new HandleResult()
                {
                    ResultCode = 1,
                    Message = "请求交易流水号为空",
                    Data = "请求交易流水号为空"
                };
            }
            if (string.IsNullOrEmpty(txnTime))
            {
                return new HandleResult()
                {
                    ResultCode = 1,
                    Message = "请求交易时间为空",
                    Data = "请求交易时间为空"
                };
            }
            if (string.IsNullOrEmpty(key))
            {
                return new HandleResult()
                {
                    ResultCode = 1,
                    Message = "环境签名key为空",
                    Data = "环境签名key为空"
                };
            }
            // The refund signature covers deviceId, oriTxnSeq, oriTxnTime, refundAmt, txnSeq and
            // txnTime in ascending name order; refundAmt is the rounded cent value, matching what
            // is sent in the body.
            try
            {
                //加入签名            
                string sign = (Unit256.SHA256("deviceId=" + deviceId + "&oriTxnSeq=" + oriTxnSeq + "&oriTxnTime=" + oriTxnTime + "&refundAmt=" + double_Refund + "&txnSeq=" + txnSeq + "&txnTime=" + txnTime   + "&key=" + key));
                var requset = new RequestCardConsumeRefund();
                requset.sign = sign;
                requset.deviceId = deviceId;
                requset.oriTxnSeq = oriTxnSeq;
                requset.oriTxnTime = oriTxnTime;
                requset.refundAmt = double_Refund;
                requset.txnSeq = txnSeq;
                requset.txnTime = txnTime;

                string url = sendrl + "clientApi/qrcode/cardConsumeRefund";

                string jsonData = JsonTool.Serialize(requset);
                var result = WebTool.PostHttp(url, jsonData, false, "", "application/json;charset=UTF-8");
                if (result.Result)
                {
                    // The JSON reply is parsed into RespondCcardConsumeRefund; only its respCode
                    // decides the outcome.
                    var resultJson = JsonTool.Deserialize<RespondCcardConsumeRefund>(result.Value.ToString());//返回实体转成字符串
                    // Only "00" counts as a successful refund; everything else is mapped through
                    // State.backState.
                    if (Object.Equals("00", resultJson.respCode))
                    {
                        return new HandleResult()
                        {
                            ResultCode = 0,
                            Message = "成功",
                            Data = resultJson
                        };
                    }
                    else
                    {
                        string strMsg = State.backState(resultJson.respCode); //返回消费失败的错误消息                            
                        return new HandleResult()
                        {
                            ResultCode = 1,
                            Message = strMsg,
                            Data = strMsg
                        };
                    }
                }
                else
                {
                    return new HandleResult()
                    {
                        ResultCode = 1,
                        Message = "金桥会员消费信息返回不正确",
                        Data = ""
                    };
                }
            }
            catch (Exception exp)
            {
                // The "退款失败" message text is reused unchanged by CardPayOrder's catch block.
                return new HandleResult()
                {
                    ResultCode = 1,
                    Message = "金桥会员消费退款失败 " + exp.Message,
                    Data = ""
                };
            }
        }

        /// <summary>
        /// 下发会员卡支付结果：对于有会员卡支付的交易，请整合方调用【会员卡支付记录更新】同步至J&Q会员系统。（只适用于会员卡支付的交易，orderId对应的是原消费交易返回的orderId）
        /// </summary>
        /// <param name="cardNo">会员卡号</param>
        /// <param name="txnAmt">订单总金额</param>
        /// <param name="orderId">原消费交易返回的订单号</param>
        /// <param name="status">会员卡支付结果状态</param>
        /// <returns></returns>
        public static HandleResult CardPayOrder(string cardNo, double txnAmt, string orderId , double status)
        {

            // Reports a member-card payment outcome for the coupon service's orderId; status is
            // sent as a number, 1 after a successful card charge and 0 after a failed one when
            // called from CodeConsume.
            string deviceId = UserManager.CurrentStoreID.ToString();//设备号             
            var now = DateTime.Now;
            string orderDay = string.Format("{0:ddHHmmss}", now);
            // Generated the same way as in Refund, but this value is used in neither the signature
            // nor the request.
            string txnSeq = State.RandomCode(4) + orderDay; //4位流水号不够用
            string txnTime = string.Format("{0:yyyyMMddHHmmss}", now); //交易时间         

            if (string.IsNullOrEmpty(deviceId))
            {
                return new HandleResult()
                {
                    ResultCode = 1,
                    Message = "设备编号为空",
                    Data = "设备编号为空"
                };
            }
            if (string.IsNullOrEmpty(cardNo))
            {
                return new HandleResult()
                {
                    ResultCode = 1,
                    Message = "会员卡号为空",
                    Data = "会员卡号为空"
                };
            }
            if (string.IsNullOrEmpty(txnTime))
            {
                return new HandleResult()
                {
                    ResultCode = 1,
                    Message = "请求交易时间为空",
                    Data = "请求交易时间为空"
                };
            }
            if (string.IsNullOrEmpty(key))
            {
                return new HandleResult()
                {
                    ResultCode = 1,
                    Message = "环境签名key为空",
                    Data = "环境签名key为空"
                };
            }
            // The signature order is cardNo, deviceId, orderId, status, txnAmt, txnTime, then key;
            // status and txnAmt are doubles, so 1 and 1000 are written as "1" and "1000".
            try
            {
                //加入签名            
                string sign = (Unit256.SHA256("cardNo=" + cardNo + "&deviceId=" + deviceId + "&orderId=" + orderId + "&status=" + status + "&txnAmt=" + txnAmt + "&txnTime=" + txnTime +"&key=" + key));
                var requset = new RequestSyncCardPayOrder();
                requset.sign = sign;
                requset.deviceId = deviceId;
                requset.cardNo = cardNo;
                requset.txnAmt = txnAmt;
                requset.orderId = orderId;
                requset.txnTime = txnTime;
                requset.status = status;

                string url = sendrl + "clientApi/qrcode/syncCardPayOrder";

                string jsonData = JsonTool.Serialize(requset);
                var result = WebTool.PostHttp(url, jsonData, false, "", "application/json;charset=UTF-8");
                if (result.Result)
                {
                    var resultJson = JsonTool.Deserialize<RespondSyncCardPayOrder>(result.Value.ToString());//返回实体转成字符串
                    // As with Refund, only "00" is treated as success, and the resulting
                    // HandleResult carries the parsed reply.
                    if (Object.Equals("00", resultJson.respCode))
                    {
                        return new HandleResult()
                        {
                            ResultCode = 0,
                            Message = "成功",
                            Data = resultJson
                        };
                    }
                    else
                    {
                        string strMsg = State.backState(resultJson.respCode); //返回消费失败的错误消息                            
                        return new HandleResult()
                        {
                            ResultCode = 1,
                            Message = strMsg,
                            Data = strMsg
                        };
                    }
                }
                else
                {
                    return new HandleResult()
                    {
                        ResultCode = 1,
                        Message = "金桥会员消费信息返回不正确",
                        Data = ""
                    };
                }
            }
            catch (Exception exp)
            {
                return new HandleResult()
                {
                    ResultCode = 1,
                    Message = "金桥会员消费退款失败 " + exp.Message,
                    Data = ""
                };
            }

        }
    }

    /// <summary>
    /// Payload for the member system's CardPay call; it is serialized to JSON and RSA-encrypted
    /// before being put into the query string, and all its amounts are strings in yuan.
    /// </summary>
    public class cardReq
    { // 会员卡的消费
        //会员卡的卡号
        public string cardNo { get; set; }
        //支付金额
        public string payMoney { get; set; }
        //系统的相关的主键
        public string orderId { get; set; }
        //系统的唯一id 防止重复支付
        public string avoideRepeatNum { get; set; }
        //订单总金额
        public string orderMoeny { get; set; }
    }

    /// <summary>
    /// 扫码消费请求实体(普通二维码消费)
    ///商户平台对请求参数根据参数名进行升序，并使用&对请求参数进行首尾相接，得到字符串A。字符串A一次加入相关字段，
    ///例如，请求报文：{"sign":"","deviceId":"","cardNo":"","txnAmt":1000,"txnSeq":"2017082810461500000500060002","txnTime":"20170828104615"}，
    ///加入签名时得到字符串A:“cardNo=89970770061062553518&deviceId=P0000001&txnAmt=1000&txnSeq=2017082810461500000500060002&txnTime=20170828104615”。
    /// </summary>
    public class RequestCodeConsume
    {
        /// <summary>
        /// The signature is computed separately over the other five fields and the key, and travels
        /// here in the body.
        /// </summary>
        public string sign { get; set; }
        public string cardNo { get; set; }
        public string deviceId { get; set; }
        /// <summary>
        /// Amount in cents; the same double value is written into the signature string.
        /// </summary>
        public double txnAmt { get; set; }
        public string txnSeq { get; set; }
        public string txnTime { get; set; }
    }

    /// <summary>
    /// 交易后返回的实体
    /// </summary>
    public class RespondCodeConsume
    {
        /// <summary>
        /// Shape of the consumption reply; respCode picks the branch in CodeConsume, and cardNo and
        /// orderId are read only on the member-card branch.
        /// </summary>
        public string sign { get; set; }
        public string respCode { get; set; }
        public string txnTime { get; set; }
        /// <summary>
        /// Declared as a double, unlike the string txnSeq sent in requests, so the reply's sequence
        /// is parsed as a number.
        /// </summary>
        public double txnSeq { get; set; }
        public double txnAmt { get; set; }
        public string deviceId { get; set; }
        public string cardNo { get; set; }
        public string orderId { get; set; }
    }

    /// <summary>
    /// 会员卡撤销请求实体
    ///  商户平台对请求参数根据参数名进行升序，并使用&对请求参数进行首尾相接，得到字符串A。字符串A一次加入相关字段，
    ///  例如，请求报文：{"deviceId": "xxx","oriTxnSeq": "00000000005","oriTxnTime": "20170615110100","txnSeq": "66600762","txnTime":"20170615112100","sign": "xxx"}，
    ///加入签名时得到字符串A，“deviceId=xxx&oriTxnSeq=00000000005&oriTxnTime=20170615110100&txnSeq=66600762&txnTime=20170615112100”。
    /// </summary>
    public class RequestCardConsume
    {
        /// <summary>
        /// Carries the same original-transaction fields as the refund request, but without a refund
        /// amount.
        /// </summary>
        public string sign { get; set; }
        public string deviceId { get; set; }
        public string oriTxnSeq { get; set; }
        public string oriTxnTime { get; set; }
        public string txnSeq { get; set; }
        public string txnTime { get; set; }
        /// <summary>
        /// The parameterless constructor leaves every property null, so objects can be filled by
        /// property setters or by deserialization.
        /// </summary>
        public RequestCardConsume() { }
        /// <summary>
        /// Sets every property in one step; the argument order differs from the alphabetical order
        /// used in signature strings.
        /// </summary>
        public RequestCardConsume(string sign, string deviceId, string oriTxnSeq, string oriTxnTime, string txnSeq, string txnTime)
        {
            this.sign = sign;
            this.deviceId = deviceId;
            this.oriTxnSeq = oriTxnSeq;
            this.oriTxnTime = oriTxnTime;
            this.txnSeq = txnSeq;
            this.txnTime = txnTime;
        }
    }
    /// <summary>
    ///  会员卡交易撤销返回实体
    ///  {"sign": "xxx","deviceId": "xxx","oriTxnSeq": "00000000005","oriTxnTime": "20170615110100","respCode": "00","txnAmt": 10000，"txnStatus":"Success",}
    /// </summary>
    public class RespondCardConsume
    {
        //商户校验签名
	    public string sign {set;get;}
	    //设备编号
        public string deviceId {set;get;}
	    //原交易序列号
	    public string oriTxnSeq {set;get;}
		//原交易时间
        public string oriTxnTime {get;set;}
	    //响应码 成功： 00
		public string respCode{get;set;}
        //交易金额
		public double txnAmt{set;get;}
		//交易状态
        public string txnStatus {set;get;}
        /// <summary>
        /// Empty constructor so a JSON reply can be deserialized into this type.
        /// </summary>
        public RespondCardConsume() { }
        /// <summary>
        /// Fills every reply field at once; txnAmt is a double, as in the other amount fields of
        /// this file.
        /// </summary>
        public RespondCardConsume(string sign, string deviceId, string oriTxnSeq, string oriTxnTime, string respCode, double txnAmt, string txnStatus)
        {
            this.sign = sign;
            this.deviceId = deviceId;
            this.oriTxnSeq = oriTxnSeq;
            this.oriTxnTime = oriTxnTime;
            this.respCode = respCode;
            this.txnAmt = txnAmt;
            this.txnStatus = txnStatus;
        }
    }
}
