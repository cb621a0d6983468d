/*
 * A 58 mm settlement receipt that keeps DuiZhangDan58's layout. Both constructors only set the
 * print time and the document name "结帐单".
 */
using System;
using System.Data;
using Com.Dalvedex.Common;


namespace Com.Dalvedex.Print
{
    /// <summary>
    /// 58结账
    /// </summary>
    public class SelfJieZhangDan58 : DuiZhangDan58
    {
        public SelfJieZhangDan58(DateTime printTime) : base()
        {
            this.PrintTime = printTime;
            this.danJuName = "结帐单";
        }
        public SelfJieZhangDan58(IDbCommand cmd,DateTime printTime):base(cmd)
        {
            this.PrintTime = printTime;
            this.danJuName = "结帐单";   
        }
    }
}
