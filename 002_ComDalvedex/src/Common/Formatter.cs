/*
 * Turns decimal, double and float values into display strings and parsed-back numbers with a
 * chosen number of decimals. The trimmed formatters drop trailing zeros, the money formatters keep
 * exactly two places, and both map negative zero to a positive zero. The unit methods pick three
 * decimals for weight units. GetMoneyBaseUnit rounds to cents and then, for weight units, snaps
 * the fraction to whole or half steps as set by the WeightMoneyPresion system setting.
 */
using System;
using System.Linq;

namespace Com.Dalvedex.Common
{
    public static class Formatter
    {
        /// <summary>
        /// 规格化decimal（保留指定位数小数）
        /// </summary>
        public static string DecimalFormatter(decimal value, int precision)
        {
            // Formats to a fixed number of places, then deletes an all-zero fractional part such
            // as ".00" for precision 2, so 5.00 becomes "5" while 5.10 stays "5.10".
            string dec = value.ToString("F" + precision.ToString())
                        .Replace(".".PadRight(precision + 1, '0'), "");

            // A remaining dot means a nonzero fraction, so only its trailing zeros are cut: "5.10"
            // becomes "5.1". This is never applied to integers, where it would turn "500" into
            // "5".
            if (dec.Contains("."))
            {
                dec = dec.TrimEnd('0');
            }
            // A small negative value can format as "-0.00", which the replace above turns into
            // "-0"; that case is shown as "0".
            if (dec == "-0")
            {
                dec = "0";
            }
            return dec;
        }

        /// <summary>
        /// 规格化double（保留指定位数小数）
        /// </summary>
        public static string DecimalFormatter(double value, int precision)
        {
            // Same steps as the decimal overload above, applied to the double's fixed-point
            // string.
            string dec = value.ToString("F" + precision.ToString())
                            .Replace(".".PadRight(precision + 1, '0'), "");
            {
                if (dec.Contains("."))
                {
                    dec = dec.TrimEnd('0');
                }
            }
            if (dec == "-0")
            {
                dec = "0";
            }
            return dec;
        }

        /// <summary>
        /// 规格化double（保留2位小数）
        /// </summary>
        public static string DecimalFormatter(double value)
        {
            return DecimalFormatter(value, 2);
        }

        /// <summary>
        /// 规格化decimal（保留2位小数）
        /// </summary>
        public static string DecimalFormatter(decimal value)
        {
            return DecimalFormatter(value, 2);
        }

        /// <summary>
        /// Unlike DecimalFormatter, this keeps both decimals, so 5 gives "5.00", and only negative
        /// zero is changed.
        /// </summary>
        public static string DecimalMoneyFormatter(decimal value)
        {
            string dec = value.ToString("F2");

            if (dec == "-0.00")
            {
                dec = "0.00";
            }

            return dec;
        }

        public static string DecimalMoneyFormatter(float value)
        {
            string dec = value.ToString("F2");

            if (dec == "-0.00")
            {
                dec = "0.00";
            }

            return dec;
        }

        /// <summary>
        /// Round-trips through the two-place string, so the result is the value at two decimal
        /// places, e.g. 3.14159 gives 3.14.
        /// </summary>
        public static decimal GetMoneyFormatter(decimal value)
        {
            return decimal.Parse(DecimalMoneyFormatter(value));
        }

        public static decimal GetMoneyFormatter(object value)
        {
            return decimal.Parse(DecimalMoneyFormatter(Convert.ToDecimal(value)));
        }

        public static decimal GetFormattedNum(decimal value, int precision)
        {
            return decimal.Parse(DecimalFormatter(value, precision));
        }

        /// <summary>
        /// 规格化计量单位数值（根据系统参数是否设置，设置保留三位小数）
        /// </summary>
        public static string GetUnitFormatter(decimal value, string unitName)
        {
            // Only the units accepted by IsSetWeightPrecision get three places; everything else,
            // including a null unit, uses the trimmed two-place format.
            if (unitName != null && IsSetWeightPrecision(unitName))
            {
                // With the setting "1" the three places are always shown (2.5 gives "2.500");
                // otherwise trailing zeros are trimmed (2.5 gives "2.5").
                if (Equals(Settings.GetSystemConfig("IsShowPrecisionForWeightUnit", "1"), "1"))
                {
                    return value.ToString("F3");
                }
                else
                {
                    return DecimalFormatter(value, 3);
                }
            }

            return DecimalFormatter(value);
        }

        /// <summary>
        /// 规格化计量单位是否有效（如果为重量单位，有效）
        /// </summary>
        public static bool IsSetWeightPrecision(string unitName)
        {
            // The match is case-sensitive and narrower than IsWeightUnit: "kg", "克", "G", "两" and
            // "磅" are not accepted here.
            if (Equals(unitName, "千克") || Equals(unitName, "公斤") || Equals(unitName, "斤") || Equals(unitName, "KG"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 规格化特殊情况计量单位
        /// </summary>
        public static string GetSpecialUnitFormatter(decimal value)
        {
            // Parsing the trimmed three-place string back to decimal and printing it again gives
            // the shortest form, e.g. 2.5000 gives "2.5".
            return decimal.Parse(DecimalFormatter(value, 3)).ToString();
        }

        public static decimal GetMoneyBaseUnit(decimal value, string unitName)
        {
            // The amount is first rounded to two places, so the fraction below is a whole number
            // of cents, and the 0.0001 test only catches a zero fraction.
            value = GetMoneyFormatter(value);
            if (!IsWeightUnit(unitName))
            {
                return value;
            }
            // Splits off the fractional part with Math.Floor, e.g. 12.70 gives valueInt 12 and
            // valueRadix 0.70.
            var valueRadix = value - Math.Floor(value);
            var valueInt = Math.Floor(value);
            if (valueRadix < 0.0001M)
            {
                return valueInt;
            }
            else
            {
                // Only "1" to "4" change the value; any other setting, including the default "0",
                // returns the two-place amount unchanged.
                string WeightMoneyPresion = Settings.GetSystemConfig("WeightMoneyPresion", "0");
                if (WeightMoneyPresion.Equals("1"))
                {
                    // Mode 1 rounds up to the next half: 12.30 gives 12.5 and 12.70 gives 13. A
                    // fraction of exactly 0.5 is left as it is.
                    if (valueRadix > 0.5M)
                    {
                        value = valueInt + 1;
                    }
                    else if (valueRadix < 0.5M)
                    {
                        value = valueInt + 0.5M;
                    }
                }
                else if (WeightMoneyPresion.Equals("2"))
                {
                    // Mode 2 rounds down to the previous half: 12.70 gives 12.5 and 12.30 gives
                    // 12.
                    if (valueRadix > 0.5M)
                    {
                        value = valueInt + 0.5M;
                    }
                    else if (valueRadix < 0.5M)
                    {
                        value = valueInt;
                    }
                }
                else if (WeightMoneyPresion.Equals("3"))
                {  //按四舍五入
                    // Rounds to a whole unit, with halves going away from zero: 12.50 gives 13.
                    value = Math.Round(value, MidpointRounding.AwayFromZero);
                }
                else if (WeightMoneyPresion == "4")
                {   //满0.75进1，满0.25取0.5，否则舍去
                    // For example, 12.80 gives 13, 12.30 gives 12.5 and 12.20 gives 12.
                    if (valueRadix >= 0.75M)
                    {
                        value = valueInt + 1;
                    }
                    else if (valueRadix >= 0.25M)
                    {
                        value = valueInt + 0.5M;
                    }
                    else
                    {
                        value = valueInt;
                    }
                }
            }
            return value;
        }

        public static bool IsWeightUnit(string unitName)
        {
            // Upper-casing lets "kg" and "g" match; a null unitName throws here, and
            // GetMoneyBaseUnit passes its unit in unchecked.
            unitName = unitName.ToUpper();

            return unitName.Equals("千克") || unitName.Equals("公斤") || unitName.Equals("KG")
                || unitName.Equals("克") || unitName.Equals("G") || unitName.Equals("斤")
                || unitName.Equals("两") || unitName.Equals("磅");
        }
    }
}
