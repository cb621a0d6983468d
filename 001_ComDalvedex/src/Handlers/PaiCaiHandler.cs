/*
 * Prices a dish's chosen preparation options (zuofa) without saving anything, and prints a
 * dish-arrangement document from JSON sent by the caller. Printing deserializes a record and its
 * details, asks PrintMethod to build the document, and then prints it.
 */
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;
using Com.Dalvedex.Print;
using static Com.Dalvedex.Print.TongZhiDan;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Com.Dalvedex.Handlers
{
    public class PaiCaiHandler
    {
        public static PaiCaiHandler Instance = new PaiCaiHandler();

        public HandleResult SetDishZuoFa(string dishId, decimal dishPrice, decimal dishNum, string zuoFaIDs)
        {
            HandleResult result = new HandleResult();

            OrderZhuoTaiDish orderDish = new OrderZhuoTaiDish();
            orderDish.DishID = dishId;
            orderDish.DishNum = dishNum;
            orderDish.DishPrice = dishPrice;
            // The zuofa surcharge is worked out by Business.QianTai from the dish's id, price and
            // quantity, so all three must be set before this call.
            orderDish.DishZuoFaMoney = Business.QianTai.CalPriceBaseZuoFa(orderDish, zuoFaIDs);
            result.CompleteSuccess = true;
            result.Data = orderDish;

            return result;
        }

        public void Print(string recordStr, string detailsStr)
        {
            ArrangeDishRecord record = JsonConvert.DeserializeObject<ArrangeDishRecord>(recordStr);
            List<ArrangeDishRecordDetail> details = JsonConvert.DeserializeObject<List<ArrangeDishRecordDetail>>(detailsStr);
            PrintMethod pm = new PrintMethod();
            // The document must be generated before PrintIt is called.
            pm.GeneratePaiCaiDanJu(record, details);
            pm.PrintIt();
        }
    }
}
