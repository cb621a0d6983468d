/*
 * Holds a dish ID together with a decimal total, SumNum, as a two-property carrier.
 */
using Com.Dalvedex.Common;
using System;

namespace Com.Dalvedex.Data
{
    public class GuQingBeforeSongDan
    {
        public decimal SumNum
        {
            get; set;
        }

        public String DishID
        {
            get; set;
        }
    }
}
