using System;

namespace Com.Dalvedex.Data
{
    /// <summary>
    /// 预结点菜
    /// </summary>
    public class OrderZhuoTaiDish : Entity
    {
        /// <summary>
        /// 预结单(桌台)点菜构造
        /// </summary>
        public OrderZhuoTaiDish()
        {
            // Starts at 100 rather than the decimal default of 0. It is the only property given a
            // starting value: every other number here starts at 0, every string at null and every
            // date at DateTime.MinValue. A row that never sets ZheKouParam therefore carries 100,
            // so 0 cannot be read as "not set".
            ZheKouParam = 100M;
        }

        /// <summary>
        /// 菜品状态（DishStatusID）：0-未送单，1-已送单
        /// </summary>
        public enum E_DISH_STATUS
        {
            未作法 = 0,
            已做法 = 1,
        }

        /// <summary>
        /// 主键
        /// </summary>
        public string UID { get; set; }
        /// <summary>
        /// 门店ID
        /// </summary>
        public int StoreID { get; set; }
        /// <summary>
        /// 订单ID
        /// </summary>
        public string OrderID { get; set; }
        /// <summary>
        /// 订单桌台ID
        /// </summary>
        public string OrderZhuoTaiID { get; set; }
        /// <summary>
        /// 菜品号
        /// </summary>
        public string DishID { get; set; }
        /// <summary>
        /// 菜品名称
        /// </summary>
        public string DishName { get; set; }
        /// <summary>
        /// 菜品类别
        /// </summary>
        public string DishTypeID { get; set; }
        /// <summary>
        /// 菜品类别
        /// </summary>
        public string DishTypeName { get; set; }
        /// <summary>
        /// 单位
        /// </summary>
        public string UnitID { get; set; }
        /// <summary>
        /// 单位
        /// </summary>
        public string UnitName { get; set; }
        /// <summary>
        /// 菜品数量
        /// </summary>
        public decimal DishNum { get; set; }
        /// <summary>
        /// 退菜数量
        /// </summary>
        public decimal DishTuiCaiNum { get; set; }
        /// <summary>
        /// 赠送数量
        /// </summary>
        public decimal DishZengSongNum { get; set; }
        /// <summary>
        /// 菜品数量是否已确认点菜(当菜品是套餐带菜时用,区分用户是否已选择过)
        /// </summary>
        public bool DishNumOK { get; set; }
        /// <summary>
        /// 特价菜信息
        /// </summary>
        public decimal DishTZS { get; set; }
        /// <summary>
        /// Prices, quantities and DishTotalMoney are independent stored values, and this class
        /// computes none of them from the others. Code that changes DishNum, DishTuiCaiNum,
        /// DishZengSongNum or a price must update DishTotalMoney, DishZheKouMoney and DishPaidMoney
        /// itself.
        /// </summary>
        public decimal DishPrice { get; set; }
        public decimal DishVIPPrice { get; set; }
        /// <summary>
        /// 网络价格
        /// </summary>
        public decimal DishWebPrice { get; set; }
        /// <summary>
        /// 做法金额
        /// </summary>
        public decimal DishZuoFaMoney { get; set; }
        /// <summary>
        /// 菜品总价
        /// </summary>
        public decimal DishTotalMoney { get; set; }
        /// <summary>
        /// 折扣金额
        /// </summary>
        public decimal DishZheKouMoney { get; set; }
        /// <summary>
        /// 已付金额
        /// </summary>
        public decimal DishPaidMoney { get; set; }
        /// <summary>
        /// 成本金额
        /// </summary>
        public decimal DishCostMoney { get; set; }
        /// <summary>
        /// 状态描述
        /// </summary>
        public string DishStatusDesc { get; set; }
        /// <summary>
        /// 状态
        /// </summary>
        public byte DishStatusID { get; set; }
        /// <summary>
        /// 服务员ID
        /// </summary>
        public string WaiterID { get; set; }
        /// <summary>
        /// 服务员
        /// </summary>
        public string WaiterName { get; set; }
        /// <summary>
        /// 是否套餐
        /// </summary>
        public bool IsPackage { get; set; }
        /// <summary>
        /// 上菜批次
        /// </summary>
        public int BatchID { get; set; }
        /// <summary>
        /// 显示顺序
        /// </summary>
        public int DishDisplayOrder { get; set; }
        /// <summary>
        /// 上菜时间
        /// </summary>
        public DateTime ShangCaiShiJian { get; set; }
        /// <summary>
        /// 是否划菜
        /// </summary>
        public bool IsHuaCai { get; set; }
        /// <summary>
        /// 是否临时菜
        /// </summary>
        public bool IsTemp { get; set; }
        /// <summary>
        /// 做法ID
        /// </summary>
        public string ZuoFaIDs { get; set; }
        /// <summary>
        /// 做法
        /// </summary>
        public string ZuoFaNames { get; set; }
        /// <summary>
        /// 口味ID
        /// </summary>
        public string KouWeiIDS { get; set; }
        /// <summary>
        /// 口味
        /// </summary>
        public string KouWeiNames { get; set; }
        /// <summary>
        /// 备用1
        /// </summary>
        public string Memo1 { get; set; }
        /// <summary>
        /// 备用2
        /// </summary>
        public string Memo2 { get; set; }
        /// <summary>
        /// 添加人
        /// </summary>
        public string AddUser { get; set; }
        /// <summary>
        /// 添加时间
        /// </summary>
        public DateTime AddTime { get; set; }
        /// <summary>
        /// 修改人
        /// </summary>
        public string UpdateUser { get; set; }
        /// <summary>
        /// 修改时间
        /// </summary>
        public DateTime UpdateTime { get; set; }
        /// <summary>
        /// 划菜类别
        /// </summary>
        public string HuaCaiNum { get; set; }
        /// <summary>
        /// 备用3
        /// </summary>
        public string Memo3 { get; set; }
        /// <summary>
        /// 备用4
        /// </summary>
        public string Memo4 { get; set; }
        /// <summary>
        /// 送单人
        /// </summary>
        public string SongDanUserName { get; set; }
        /// <summary>
        /// 送单时间
        /// </summary>
        public DateTime SongDanTime { get; set; }
        /// <summary>
        /// 该菜品的提成
        /// </summary>
        public decimal DishTiChengMoney { get; set; }
        /// <summary>
        /// 是否特价菜
        /// </summary>
        public bool IsTeJia { get; set; }
        /// <summary>
        /// 备用5
        /// </summary>
        public string Memo5 { get; set; }
        /// <summary>
        /// 备用6
        /// </summary>
        public string Memo6 { get; set; }

        /// <summary>
        /// Neither this nor FenTanDishPaidMoney is derived here. Both hold whatever the caller last
        /// assigned, and 0 on a new row.
        /// </summary>
        public decimal FenTanDishPrice { get; set; }
        /// <summary>
        /// 分摊的金额，不用于存储，统计用的
        /// </summary>
        public decimal FenTanDishPaidMoney { get; set; }
        /// <summary>
        /// 父级id
        /// </summary>
        public string ParentID { get; set; }


        /// <summary>
        /// 特价菜
        /// </summary>
        public string ShiTeJiaParam { get; set; }
        /// <summary>
        /// 1-梦知道菜折扣
        /// </summary>
        public decimal ZheKouParam { get; set; }
        /// <summary>
        /// 三方参数
        /// </summary>
        public string ActivityParam { get; set; }
        /// <summary>
        /// '0-无，1-梦知道菜折扣, 2-菜品包，3-赠送，4-折扣券 5-分享菜，'
        /// </summary>
        public int ActivityMode { get; set; }
        /// <summary>
        /// Not tied in code to ActivityMode; it stays 0 unless set, whatever the mode.
        /// </summary>
        public int ActivityTimes { get; set; }

        /// <summary>
        /// 原价
        /// </summary>
        public decimal OriginPrice { get; set; }

        public string Memo7 { get; set; }
        public string Memo8 { get; set; }
        public string Spec { get; set; }
    }
}
