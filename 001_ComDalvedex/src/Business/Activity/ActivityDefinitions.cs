using Com.Dalvedex.Data;

namespace Com.Dalvedex.Business.Activity
{
    /// <summary>
    /// 促销活动接口
    /// </summary>
    public interface IActivity
    {
        /// <summary>
        /// 活动
        /// </summary>
        BaseActivity Activity { get; set; }

        /// <summary>
        /// 活动的文字描述
        /// </summary>
        string ActivityInfo { get; }

        bool CanApplyActivity(out string errorMsg);

        bool CanRefreshActivity(out string errorMsg);

        bool ApplyActivity(out string errorMsg);

        bool CanCancelActivity();

        bool CancelActivity();
    }

    /// <summary>
    /// 活动类型（BaseActivity.ActivityType / OrderActivity.ActivityType）中满额类活动的取值
    /// </summary>
    public enum ActivityTypeEnum
    {
        /// <summary>
        /// 满金额赠菜
        /// </summary>
        Full_AmoutPresente = 2,
        /// <summary>
        /// 整单满额折扣
        /// </summary>
        Full_Amout_BanJia = 10,
        /// <summary>
        /// 满额优免
        /// </summary>
        Rule4 = 4,
        /// <summary>
        /// 满额追加菜
        /// </summary>
        Rule5 = 9,
    }

    /// <summary>
    /// 结算记录类型（OrderJieSuan.JieSuanType）
    /// </summary>
    public enum JieSuanTypeEnum
    {
        /// <summary>
        /// 活动优惠
        /// </summary>
        ActivityYouHui = 98,
    }

    /// <summary>
    /// 活动数据取值
    /// </summary>
    public static class DataHelper
    {
        /// <summary>
        /// 是否特价（OrderZhuoTaiDish.IsTeJia）
        /// </summary>
        public enum E_IS_TE_JIA
        {
            否 = 0,
            是 = 1,
        }
    }
}
