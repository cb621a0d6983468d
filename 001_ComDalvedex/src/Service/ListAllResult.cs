using System.Collections.Generic;

namespace Com.Dalvedex.Service
{
    public class ListAllResult
    {
        public List<FoodItemModel> foodItems { get; set; }
    }
    public class FoodItemModel
    {
        public string foodId { get; set; }
    }
}
