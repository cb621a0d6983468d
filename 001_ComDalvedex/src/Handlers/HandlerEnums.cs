namespace Com.Dalvedex.Handlers
{
    /// <summary>
    /// 账单折扣类型（OrderZheKou.ZheKouType）
    /// </summary>
    public enum ZheKouType
    {
        普通折扣 = 0,
        Member = 1,
        自由折扣 = 2,
        HuiYuanJia = 3,
    }

    /// <summary>
    /// 账单折扣来源（OrderZheKou.ZheKouSource）
    /// </summary>
    public enum OrderZhekouSource
    {
        前台 = 0,
        SystemChoice = 1,
    }

    /// <summary>
    /// 账单来源（OrderInfo.Source），快餐取单时排除的线上来源
    /// </summary>
    public enum OrderSource
    {
        FWY = 26,
        SZ = 27,
        HGMall = 28,
        ZJMall = 29,
    }
}
