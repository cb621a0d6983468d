using System;

namespace Com.Dalvedex.Data
{
    /// <summary>
    /// 微信菜品表
    /// </summary>
    public class BaseWeiXinDish : Entity
    {
        public string UID { get; set; }
        public int GroupID { get; set; }
        public int StoreID { get; set; }
        public string DishUID { get; set; }
        public bool IsEnable { get; set; }
        public DateTime AddTime { get; set; }
        public string AddUser { get; set; }
        public DateTime UpdateTime { get; set; }
        public string UpadteUser { get; set; }
        public bool IsTuiJian { get; set; }
        public int Sort { get; set; }
        public int IsWaiMai { get; set; }
        public decimal Mealfee { get; set; }
        public int MealfeeUnit { get; set; }
        public string RelateDishUID { get; set; }
        public string RelatePSFDishUID { get; set; }
        public decimal SalesCount { get; set; }
        public DateTime TongJiDate { get; set; }
        public string Bak1 { get; set; }
        public string Bak2 { get; set; }
        public string Bak3 { get; set; }
        public int IFIsOnlyShow { get; set; }
        public string Memo1 { get; set; }
        public string Memo2 { get; set; }
        public string Memo3 { get; set; }
        public string Memo4 { get; set; }
        public string Memo5 { get; set; }
    }
}
