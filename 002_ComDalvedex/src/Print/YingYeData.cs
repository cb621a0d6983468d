/*
 * Data-only types for a business summary report: YingYeData holds per-meal-period counts, totals
 * and several JSON strings, and links to a ChongZhiData of recharge figures. ChongZhiData in turn
 * holds lists of caiwukemu, TimerCardHis and SignReplayInfo items. None of these types has any
 * logic except the SignReplayInfo constructor, so every meaning comes from whoever fills and reads
 * them.
 */
using System.Collections.Generic;

namespace Com.Dalvedex.Print
{
    public class YingYeData
    {
        public string cb { get; set; }
        public int sumZhuoTaiNum { get; set; }
        public decimal zhuoJunXiaoFei { get; set; }
        public int sumPeopleNum { get; set; }
        public decimal renJunXiaoFei { get; set; }
        public int orderCount { get; set; }
        /// <summary>
        /// The *Json properties carry serialized text; the classes never parse it.
        /// </summary>
        public string statisticsTypeJson { get; set; }
        public decimal packageDiscountAmount { get; set; }
        public decimal orderZengSongMoney { get; set; }
        public decimal totalYouMian { get; set; }
        public string statisticsTypeZengSongJson { get; set; }
        public decimal totalMoLing { get; set; }
        public decimal totalZheKou { get; set; }
        public decimal totalYingYe { get; set; }
        public decimal orderTuiCaiMoney { get; set; }
        public int fanJieSuanNum { get; set; }
        public string jieSuanJson { get; set; }
        public string DepositJson { get; set; }
        public decimal ZKMoney { get; set; }
        public string zheKouJson { get; set; }
        /// <summary>
        /// Nested recharge data; it stays null unless assigned.
        /// </summary>
        public ChongZhiData chongZhiInfo { get; set; }
        public string huiYuanJieSuansJson { get; set; }
        public string showAllPaymentTotalJson { get; set; }
    }

    /// <summary>
    /// Uses public fields, not properties, so binders or serializers that handle only properties
    /// will skip these members.
    /// </summary>
    public class ChongZhiData
    {
        public decimal totalchongzhimoney;
        public decimal totalzengsongmoney;
        public List<caiwukemu> cwkm;
        public List<caiwukemu> cwkm_fuchongzhi;
        public List<caiwukemu> cwkmtuika;
        public int totalchongzhimoney_count;
        public int totalzengsongmoney_count;
        public decimal totalrepaymoney;
        public int totalrepay_count;
        /// <summary>
        /// Typed as object, so readers must check the runtime type before using it as a number.
        /// </summary>
        public object cardhismoney;
        public int cardhiscount;
        public decimal onlytotalhismoney;
        /// <summary>
        /// Nullable, so an unset value stays distinguishable from zero.
        /// </summary>
        public decimal? cardcancelmoney;
        public decimal cardcancelzsmoney;
        public int? cardcancelcount;
        public int? fuchongzhicount;
        public decimal? fuchongzhimoney;

        public decimal validHuiYuanCradCostCZMoney;
        public decimal validHuiYuanCradCostZSMoney;

        /// <summary>
        /// Lists start out null and have to be created before items are added.
        /// </summary>
        public List<SignReplayInfo> signreplayinfo;


        /// <summary>
        /// 当次更名更号次数
        /// </summary>
        public int SameCardChangeCount;
        /// <summary>
        /// 当次换卡次数
        /// </summary>
        public int DiffCardChangeCount;

        /// <summary>
        /// 开卡
        /// </summary>
        public List<TimerCardHis> OpenTCardHis;

        /// <summary>
        /// 续费
        /// </summary>
        public List<TimerCardHis> RenewalTCardHis;

        /// <summary>
        /// 开卡合计金额
        /// </summary>
        public decimal ToTalOpenTCardMoney;

        /// <summary>
        /// 赠送续期合计金额
        /// </summary>
        public decimal ToTalRenewalTCardMoney;
    }

    public class caiwukemu
    {
        public bool? IfShiShou { get; set; }
        public string cwkmname { get; set; }
        public decimal chongzhimoney { get; set; }
        public decimal kafei { get; set; }
        public decimal zengsongmoney { get; set; }
        public decimal HisMoney { get; set; }
    }

    public class TimerCardHis
    {
        public bool? IfShiShou { get; set; }

        public string CWKMName { get; set; }
        public decimal HisMoney { get; set; }
        public decimal kafei { get; set; }
    }

    public class SignReplayInfo
    {
        /// <summary>
        /// Starts each instance with an empty string and zeros, so a new item has no null account
        /// name.
        /// </summary>
        public SignReplayInfo()
        {
            RepayCWKM = string.Empty;
            RepayMoney = 0.00m;
            ReplayCount = 0;
        }

        public string RepayCWKM { get; set; }
        public decimal RepayMoney { get; set; }
        public int ReplayCount { get; set; }
    }
}
