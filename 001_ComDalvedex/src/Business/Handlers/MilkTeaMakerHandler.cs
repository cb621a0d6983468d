/*
 * Turns one order dish record into a JSON reply string: a fixed envelope (message, fresh trace ID,
 * code "000", success flag) wraps a single food object built from the dish's order ID, dish ID,
 * UID, trimmed name, combined quantity and preparation notes. A null dish still yields the same
 * envelope, but with success "false" and no data. The two private classes exist only to give that
 * JSON its shape.
 */
using Com.Dalvedex.Common;

using Com.Dalvedex.Data;

namespace Com.Dalvedex.Business.Handlers
{
    public class MilkTeaMakerHandler
    {


        public static string Generate(HisOrderZhuoTaiDish orderDish)
        {
            // A null dish returns the same code "000" and message as a good call, so only the
            // success field tells the two cases apart.
            if (null == orderDish)
            {
                return JsonTool.Serialize(new MilkTeaMakerResponse() { 

                    msg = "执行成功",
                    traceID = CommonTool.GetGuid(),
                    clientType = "",
                    code="000",
                    msgType="0",
                    success="false",
                    data = null,
                    moreParams = null
                    
                });
            }

            MilkTeaMakerResponse response = new MilkTeaMakerResponse()
            {

                msg = "执行成功",
                traceID = CommonTool.GetGuid(),
                clientType = "",
                code = "000",
                msgType = "0",
                success = "true",
                moreParams = null

            };
            // DishName must not be null because it is trimmed. The quantity sent is DishNum plus
            // DishZengSongNum, e.g. 2 plus 1 gives 3 before formatting. Fields not taken from the
            // dish go out as empty strings.
            FoodObject foodObject = new FoodObject()
            {

                orderKey = orderDish.OrderID,
                unitKey = "",
                foodKey = orderDish.DishID,
                itemID = orderDish.UID,
                foodName = orderDish.DishName.Trim(),
                foodNumber = Formatter.DecimalMoneyFormatter(orderDish.DishNum+orderDish.DishZengSongNum),
                foodCancelNumber = "",
                parentItemKey = "",
                itemKey = "",
                tableName = ""
            };
            foodObject.foodRemark = orderDish.ZuoFaNames;
            response.data = foodObject;
            return JsonTool.Serialize(response);

        }


        /// <summary>
        /// success is a string, so the reply carries "true" or "false" as text rather than a
        /// boolean.
        /// </summary>
        private class MilkTeaMakerResponse
        {
            public  string msg { get; set; }
            public string traceID { get; set; }
            public string clientType { get; set; }
            public string code { get; set; }
            public string msgType { get; set; }
            public FoodObject data { get; set; }
            public string success { get; set; }
            public object moreParams { get; set; }

        }

        private class FoodObject
        {
            /// <summary>
            /// order单号
            /// </summary>
            public string orderKey { get; set; }

            /// <summary>
            /// 档口号
            /// </summary>
            public string unitKey { get; set; }

            /// <summary>
            /// 菜品原料单号
            /// </summary>
            public string foodKey { get; set; }

            /// <summary>
            /// 此笔小单的编号"0000 0006"
            /// </summary>
            public string itemID { get; set; }

            /// <summary>
            /// 菜品名称
            /// </summary>
            public string foodName { get; set; }
            /// <summary>
            /// 菜品数量
            /// </summary>
            public string foodNumber { get; set; }

            /// <summary>
            /// 菜品作废数量
            /// </summary>
            public string foodCancelNumber { get; set; }

            /// <summary>
            ///父组件key
            /// </summary>
            public string parentItemKey { get; set; }

            /// <summary>
            /// 菜品备注
            /// </summary>
            public string foodRemark { get; set; }

            /// <summary>
            /// 未知参数
            /// </summary>
            public string itemKey { get; set; }

            /// <summary>
            /// 桌台名称
            /// </summary>
            public string tableName { get; set; }


        }


    }
}
