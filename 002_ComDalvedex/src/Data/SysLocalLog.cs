using System;

namespace Com.Dalvedex.Data
{
    /// <summary>
    /// 系统本地日志
    /// </summary>
    public class SysLocalLog : Entity
    {
        /// <summary>
        /// 业务对象构造
        /// </summary>
        public SysLocalLog()
        {}

        #region 公共属性
        /// <summary>
        /// 主键
        /// </summary>
        public string UID { get; set; }
        /// <summary>
        /// 门店ID
        /// </summary>
        public int StoreID { get; set; }
        /// <summary>
        /// 来源
        /// </summary>
        public int Source { get; set; }
        /// <summary>
        /// 主机名
        /// </summary>
        public string ClientName { get; set; }
        /// <summary>
        /// 内容
        /// </summary>
        public string Content { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string Memo { get; set; }
        /// <summary>
        /// 添加时间
        /// </summary>
        public DateTime AddTime { get; set; }
        /// <summary>
        /// 添加人
        /// </summary>
        public string AddUser { get; set; }
        #endregion
    }
}
