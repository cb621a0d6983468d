using System;

namespace Com.Dalvedex.Data
{
    /// <summary>
    /// 会员打印记录表
    /// </summary>
    public class MemberPrintRecord : Entity
    {
        /// <summary>
        /// 主键ID
        /// </summary>
        public string UID { get; set; }
        /// <summary>
        /// 桌台名称
        /// </summary>
        public string ZhuoTaiName { get; set; }
        /// <summary>
        /// openID
        /// </summary>
        public string OpenID { get; set; }
        /// <summary>
        /// 会员ID
        /// </summary>
        public string MemberID { get; set; }
        /// <summary>
        /// 会员姓名
        /// </summary>
        public string MemberName { get; set; }
        /// <summary>
        /// 会员昵称
        /// </summary>
        public string MemberNickName { get; set; }
        /// <summary>
        /// 会员性别
        /// </summary>
        public string MemberSex { get; set; }
        /// <summary>
        /// 会员生日
        /// </summary>
        public string MemberBirthDay { get; set; }
        /// <summary>
        /// 会员本月消费金额
        /// </summary>
        public decimal MonthCunSumeMoney { get; set; }
        /// <summary>
        /// 会员本月消费频次
        /// </summary>
        public decimal MonthCunSumeCount { get; set; }
        /// <summary>
        /// 会员禁忌
        /// </summary>
        public string MemberNotLikeGoods { get; set; }
        /// <summary>
        /// 会员喜好类别
        /// </summary>
        public string MemberLikeDishType { get; set; }
        /// <summary>
        /// 会员口味
        /// </summary>
        public string MemberFlavor { get; set; }
        /// <summary>
        /// 公司ID
        /// </summary>
        public int GroupID { get; set; }
        /// <summary>
        /// 门店ID
        /// </summary>
        public int StoreID { get; set; }
        /// <summary>
        /// 添加时间
        /// </summary>
        public DateTime AddTime { get; set; }
        /// <summary>
        /// 状态
        /// </summary>
        public int Status { get; set; }
        /// <summary>
        /// 状态描述
        /// </summary>
        public string StatusInfo { get; set; }
        /// <summary>
        /// 备份1
        /// </summary>
        public string Bak1 { get; set; }
        /// <summary>
        /// 备份2
        /// </summary>
        public string Bak2 { get; set; }
        /// <summary>
        /// 备份3
        /// </summary>
        public string Bak3 { get; set; }
    }
}
