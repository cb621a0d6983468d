using System.Collections.Generic;
using System.Data;
using Com.Dalvedex.Common;

namespace Com.Dalvedex.Service
{
    /// <summary>
    /// AI菜品识别接口
    /// </summary>
    public interface IAiInterface
    {
        string InitAi();
        string PredictFood(string imgKey);
        string DetectFoodItem(string imgKey);
        string AddFoodItem(string key, string b64Images);
        string DeleteFoodItem(string key);
        string GetDishByTypeWithFeature(string TypeCode, string Filter, int PageIndex, int PageSize);
        string AiAutoControl(int type);
    }

    /// <summary>
    /// AI识别实现的创建
    /// </summary>
    public static class AiFactory
    {
        public static IAiInterface GetAiInstance()
        {
            return new ChelmeyTool();
        }
    }

    /// <summary>
    /// 识别结果
    /// </summary>
    public class PredictFoodResult
    {
        public List<PredictFoodResultModel> predictResults { get; set; }
    }

    /// <summary>
    /// 识别出的单个菜品及其在图片中的位置
    /// </summary>
    public class PredictFoodResultModel
    {
        public string UID { get; set; }
        public string dishName { get; set; }
        public decimal salePrice { get; set; }
        public decimal score { get; set; }
        public decimal x { get; set; }
        public decimal y { get; set; }
        public decimal width { get; set; }
        public decimal height { get; set; }
        public List<SimilarDish> similarDishes { get; set; }
    }

    /// <summary>
    /// 相似菜品
    /// </summary>
    public class SimilarDish
    {
        public string dishid { get; set; }
        public string dishName { get; set; }
        public decimal salePrice { get; set; }
        public decimal score { get; set; }
    }

    /// <summary>
    /// AI识别用的本地菜品类别及菜品查询
    /// </summary>
    public class AIDishPredict
    {
        /// <summary>
        /// 全部启用的菜品类别
        /// </summary>
        public string GetDishType()
        {
            return DataManager.Instance.DateTableToJson(QueryDishType());
        }

        /// <summary>
        /// 分页取菜品类别，返回 JSON + "$@" + 页数
        /// </summary>
        public string GetDishTypePaging(int PageIndex, int PageSize)
        {
            return ToPage(QueryDishType(), PageIndex, PageSize);
        }

        /// <summary>
        /// 按类别编码与关键字分页取菜品，返回 JSON + "$@" + 页数
        /// </summary>
        public string GetDishByType(string TypeCode, string Filter, int PageIndex, int PageSize)
        {
            string sql = "select b.UID DishID,b.DishCode,b.DishName,b.SalePrice,replace(b.UpdateTime,'T',' ') UpdateTime,c.TypeName from BaseDish b inner join BaseDishType c on b.TypeID = c.UID"
                + " where b.StoreID = ? and b.IsEnable=1 and c.IsEnable=1 and b.DishCode <> '' and (b.SpecsDishUID is null or b.SpecsDishUID='')";
            List<object> args = new List<object> { UserManager.CurrentStoreID };
            if (!string.IsNullOrEmpty(TypeCode))
            {
                sql += " and c.TypeCode = ?";
                args.Add(TypeCode);
            }
            if (!string.IsNullOrEmpty(Filter))
            {
                sql += " and (b.DishCode like ? or b.DishName like ? or b.QuickCode1 like ?)";
                args.AddRange(new object[] { "%" + Filter + "%", "%" + Filter + "%", "%" + Filter + "%" });
            }
            sql += " order by b.DishName";
            return ToPage(DataManager.Instance.ExecuteQueryReturnTable(sql, args.ToArray()), PageIndex, PageSize);
        }

        private DataTable QueryDishType()
        {
            return DataManager.Instance.ExecuteQueryReturnTable("select UID,TypeCode,TypeName from BaseDishType where IsEnable=1 order by TypeCode", null);
        }

        private string ToPage(DataTable table, int PageIndex, int PageSize)
        {
            if (table == null || PageSize <= 0)
            {
                return "";
            }
            DataTable page = table.Clone();
            for (int i = (PageIndex - 1) * PageSize; i < PageIndex * PageSize && i < table.Rows.Count; i++)
            {
                if (i >= 0)
                {
                    page.ImportRow(table.Rows[i]);
                }
            }
            int pageCount = (table.Rows.Count + PageSize - 1) / PageSize;
            return DataManager.Instance.DateTableToJson(page) + "$@" + pageCount;
        }
    }
}
