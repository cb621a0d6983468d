using System;

namespace Com.Dalvedex.Data
{
    /// <summary>
    /// 菜品按钮背景表
    /// </summary>
    public class DishItemBg : Entity
    {
        public string UID { get; set; }
        public string ItemID { get; set; }
        public int Mode { get; set; }
        public string ForeColor { get; set; }
        public string BgColor { get; set; }
        public string BmpPath { get; set; }
        public DateTime AddTime { get; set; }
        public DateTime UpdateTime { get; set; }
    }
}
