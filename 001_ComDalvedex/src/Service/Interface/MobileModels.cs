using System.Collections.Generic;

namespace Com.Dalvedex.Service.Interface
{
    /// <summary>
    /// 划单（部分划菜）时查询出的菜品剩余信息
    /// </summary>
    public class HuaDanOrderInfoModel
    {
        public string OrderID { get; set; }
        public string OrderCode { get; set; }
        public string ZTUID { get; set; }
        public string ZTName { get; set; }
        public string DishUID { get; set; }
        public string DishID { get; set; }
        public string DishName { get; set; }
        /// <summary>
        /// 剩余未划数量
        /// </summary>
        public decimal LeftNum { get; set; }
        public string UnitName { get; set; }
    }

    /// <summary>
    /// 已划单记录（OrderHuaDanPart）
    /// </summary>
    public class HuaDanPartInfoModel
    {
        public string DishUID { get; set; }
        public string DishID { get; set; }
        public string DishName { get; set; }
        public decimal HuaDanNum { get; set; }
    }

    /// <summary>
    /// 整桌划单时桌台未划菜品
    /// </summary>
    public class DishTempInfoModel
    {
        public string OrderID { get; set; }
        public string OrderCode { get; set; }
        public string ZTUID { get; set; }
        public string ZhuoTaiName { get; set; }
        public string DishUID { get; set; }
        public string DishID { get; set; }
        public string DishName { get; set; }
        public string UnitName { get; set; }
        public decimal DishNum { get; set; }
        public bool IsPackage { get; set; }
    }

    /// <summary>
    /// 移动端下发的沽清扣减菜品
    /// </summary>
    public class GuQingDish
    {
        public string DishID { get; set; }
        public string DishNumber { get; set; }
    }

    /// <summary>
    /// 账单及其桌台、折扣、菜品、结算信息
    /// </summary>
    public class OrderRelatedObject
    {
        public Dictionary<string, object> orderInfo { get; set; }
        public Dictionary<string, object> orderZhuoTai { get; set; }
        public Dictionary<string, object> orderZheKou { get; set; }
        public List<Dictionary<string, object>> orderDishList { get; set; }
        public List<Dictionary<string, object>> orderJieSuanList { get; set; }
    }

    /// <summary>
    /// 接口返回码
    /// </summary>
    public static class ResultCode
    {
        /// <summary>
        /// 成功（与 HandleResult.CompleteSuccess 一致）
        /// </summary>
        public const int Successful = 0;
    }

    /// <summary>
    /// 权限类别（SysRight.RightType）
    /// </summary>
    public enum RightType
    {
        MuZhang = 10,
        LiuShui = 20,
        WeiDian = 30,
    }

    /// <summary>
    /// 桌台状态（SysTableState.TableState）
    /// </summary>
    public enum TableStatusEnums
    {
        Clearing = 1,
    }
}
