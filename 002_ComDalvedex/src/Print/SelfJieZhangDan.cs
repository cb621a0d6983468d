/*
 * Abstract base for self-service settlement receipts, with static factories that pick a
 * paper-width variant. Both factories return the 80 mm or 76 mm class for those widths and the 58
 * mm class for any other value.
 */
using System;
using System.Data;
using Com.Dalvedex.Common;

namespace Com.Dalvedex.Print
{
    public abstract class SelfJieZhangDan:DanJu
    {
        public SelfJieZhangDan(DateTime printTime)
           : base()
        {
        }
        public SelfJieZhangDan(IDbCommand cmd)
            : base(cmd)
        { }
        /// <summary>
        /// Passes the command and print time to the chosen variant. Any paper type other than 80 or
        /// 76 mm falls back to 58 mm.
        /// </summary>
        public static DuiZhangDan GetSelfJieZhangDan(IDbCommand cmd, E_PAPER_TYPE type, DateTime printTime)
        {
            if (type == E_PAPER_TYPE.八十毫米)
                return new SelfJieZhangDan80(cmd, printTime);
            else
                if (type == E_PAPER_TYPE.七十六毫米)
                return new SelfJieZhangDan76(cmd, printTime);
            else
                return new SelfJieZhangDan58(cmd, printTime);
        }

        /// <summary>
        /// Works like the factory above but without a command, using each variant's parameterless
        /// constructor.
        /// </summary>
        public static DuiZhangDan GetSelfJieZhangDan( E_PAPER_TYPE type, DateTime printTime)
        {
            if (type == E_PAPER_TYPE.八十毫米)
                return new SelfJieZhangDan80(printTime);
            else
                if (type == E_PAPER_TYPE.七十六毫米)
                return new SelfJieZhangDan76(printTime);
            else
                return new SelfJieZhangDan58(printTime);
        }
    }
}
