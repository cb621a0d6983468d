/*
 * Declares an abstract report whose subclasses implement Generate to return printable text for a
 * date range, meal period, sort, condition, type list and hall list, reporting through hasData
 * whether rows were found. The static factory picks the subclass by paper width: the 80 variant
 * for P80 and the 58 variant for any other paper type.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Com.Dalvedex.Common;

namespace Com.Dalvedex.Print
{
    /// <summary>
    /// 退单赠送报表基类
    /// </summary>
    public abstract class TuiDanZengSongReport : DanJu
    {
        /// <summary>
        /// 生成报表
        /// </summary>
        public abstract string Generate(DateTime beginQueryDate, DateTime endQueryDate, string cbID,string sort, string condition, List<string> typeids, List<string> tmlcList, out bool hasData);

        public TuiDanZengSongReport()
        {
        }

        public TuiDanZengSongReport(IDbCommand cmd)
            : base(cmd)
        {
        }
        /// <summary>
        /// 取得退单赠送的实例
        /// </summary>
       
        public static TuiDanZengSongReport GetTuiDanZengSongReport(E_PAPER_TYPE type)
        {
                if (type == E_PAPER_TYPE.P80)
                {
                    return new TuiDanZengSongReport80();
                }
                return new TuiDanZengSongReport58();
        }
    }
}
