/*
 * Defines the abstract base for the sales report printers: Generate builds the report text for a
 * date range and reports through hasData whether any rows were found. The static factory picks the
 * concrete class from the paper type and the IsFenTanFeiShiShou setting. When that setting is its
 * default "0", 八十毫米 gives XiaoShouReport80 and any other paper type gives XiaoShouReport58;
 * otherwise XiaoShouTextFenTan receives the paper type.
 */
using Com.Dalvedex.Data;
using Com.Dalvedex.Common;
using System;
using System.Collections.Generic;

namespace Com.Dalvedex.Print
{
    public abstract class XiaoShouReport : DanJu
    {
        public class Tmlc
        {
            public string Name
            {
                get; set;
            }
            public string UID
            {
                get; set;
            }
        }
        public abstract string Generate(DateTime beginQueryDate, DateTime endQueryDate, string cbID, string sort, string condition, List<string> typeids, List<string> tmlcList, out bool hasData);
        public XiaoShouReport() : base()
        {
        }
        public XiaoShouReport(System.Data.IDbCommand cmd)
            : base(cmd)
        {

        }

        public static XiaoShouReport GetXiaoShouReport(E_PAPER_TYPE type)
        {
            if (type == E_PAPER_TYPE.八十毫米)
            {
                if (Settings.GetSystemConfig("IsFenTanFeiShiShou", "0") == "0")
                {
                    return new XiaoShouReport80();
                }
                return new XiaoShouTextFenTan(type);
            }
            if (Settings.GetSystemConfig("IsFenTanFeiShiShou", "0") == "0")
            {
                return new XiaoShouReport58();
            }
            return new XiaoShouTextFenTan(type);
        }
    }
}
