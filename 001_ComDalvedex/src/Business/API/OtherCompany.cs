/*
 * Plain data carriers for two card exchanges, consume-refund and pay-order sync, each with a
 * request type and a matching response type. None of them holds logic beyond storing properties.
 * The refund pair can be filled property by property or in one step through its full constructor,
 * while the pay-order pair has only empty constructors.
 */
using System;
using Com.Dalvedex.Common;

namespace Com.Dalvedex.Business.API
{
    /// <summary>
    /// Points at the original transaction through oriTxnSeq and oriTxnTime, and gives the refund
    /// its own txnSeq and txnTime.
    /// </summary>
    public class RequestCardConsumeRefund
    {
        public String sign { get;set;}
        public String deviceId { get; set; }
        public string oriTxnSeq { get; set; }
        public string oriTxnTime { get; set; }
        public double refundAmt { get; set; }
        public string txnSeq { get; set; }
        public string txnTime { get; set; }
        public RequestCardConsumeRefund() { 
        }
        public RequestCardConsumeRefund(String sign, String deviceId, String oriTxnSeq,
                String oriTxnTime, double  refundAmt, String txnSeq,
                String txnTime)
        {
            this.sign = sign;
            this.deviceId = deviceId;
            this.oriTxnSeq = oriTxnSeq;
            this.oriTxnTime = oriTxnTime;
            this.refundAmt = refundAmt;
            this.txnSeq = txnSeq;
            this.txnTime = txnTime;
        }
    }
    /// <summary>
    /// Echoes the refund request's fields and adds respCode; txnSeq is a double here but a string
    /// on the request, so moving it between the two types needs a conversion.
    /// </summary>
    public class RespondCcardConsumeRefund
    {
        public String sign { get; set; }
        public String deviceId { get; set; }
        public string oriTxnSeq { get; set; }
        public string oriTxnTime { get; set; }
        public double refundAmt { get; set; }
        public string respCode { get; set; }
        public double txnSeq { get; set; }
        public string txnTime { get; set; }
        public RespondCcardConsumeRefund()
        {
        }
        /// <summary>
        /// Assigns each of the eight arguments to its matching property without checks, so null
        /// strings pass straight through.
        /// </summary>
        public RespondCcardConsumeRefund(String sign, String deviceId, String oriTxnSeq,
                String oriTxnTime, double refundAmt, String respCode, double txnSeq,
                String txnTime)
        {
            this.sign = sign;
            this.deviceId = deviceId;
            this.oriTxnSeq = oriTxnSeq;
            this.oriTxnTime = oriTxnTime;
            this.refundAmt = refundAmt;
            this.respCode = respCode;
            this.txnSeq = txnSeq;
            this.txnTime = txnTime;
        }
    }
    /// <summary>
    /// Reports one card payment by cardNo, txnAmt, orderId and txnTime; status is held as a double.
    /// </summary>
    public class RequestSyncCardPayOrder
    {
        public string sign { get; set; }
        public string deviceId { get; set; }
        public string cardNo { get; set; }
        public double txnAmt { get; set; }
        public string orderId { get; set; }
        public string txnTime { get; set; }
        public double status { get; set; }
        public RequestSyncCardPayOrder()
        {

        }
    }
    public class RespondSyncCardPayOrder
    {
        public string sign { get; set; }
        public string respCode { get; set; }
        public RespondSyncCardPayOrder()
        {
        }
    }
}
