/*
 * A 76 mm settlement receipt built on DuiZhangDan76. It only stores the given print time and the
 * name "结帐单".
 */
using System;
using System.Data;

namespace Com.Dalvedex.Print
{
    public class SelfJieZhangDan76 : DuiZhangDan76
    {
        public SelfJieZhangDan76(DateTime printTime) :base()
        {
            this.PrintTime = printTime;
            this.danJuName = "结帐单";

        }
        public SelfJieZhangDan76(IDbCommand cmd,DateTime printTime):base(cmd)
        {
            this.PrintTime = printTime;
            this.danJuName = "结帐单";   
        }
    }
}
