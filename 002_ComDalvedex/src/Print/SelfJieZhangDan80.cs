/*
 * An 80 mm settlement receipt that reuses DuiZhangDan80's layout. Each constructor only records
 * the print time and names the document "结帐单".
 */
using System;
using System.Data;
using Com.Dalvedex.Common;

namespace Com.Dalvedex.Print
{
    /// <summary>
    /// 80结账
    /// </summary>
    public class SelfJieZhangDan80 : DuiZhangDan80
    {
        public SelfJieZhangDan80(DateTime printTime) : base()
        {
            this.PrintTime = printTime;
            this.danJuName = "结帐单";

        }
        public SelfJieZhangDan80(IDbCommand cmd,DateTime printTime):base(cmd)
        {
            this.PrintTime = printTime;
            this.danJuName = "结帐单";   
        }
    }
}
