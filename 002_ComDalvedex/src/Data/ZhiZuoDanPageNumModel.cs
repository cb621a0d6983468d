namespace Com.Dalvedex.Data
{
    /// <summary>
    /// 制作单页码
    /// </summary>
    public class ZhiZuoDanPageNumModel
    {
        /// <summary>
        /// Page numbers are decimal, not int, so convert them before using them as counts or
        /// indexes.
        /// </summary>
        public string UID { get; set; }
        /// <summary>
        /// 总页数
        /// </summary>
        public decimal TotalPageNum { get; set; }
        /// <summary>
        ///起始页码
        /// </summary>
        public decimal StartPageNum { get; set; }
        /// <summary>
        /// 当前页
        /// </summary>
        public decimal CurrPageNum { get; set; }
    }
}
