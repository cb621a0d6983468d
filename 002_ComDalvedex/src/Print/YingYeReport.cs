/*
 * Declares an abstract report type built on DanJu, whose subclasses turn a query date range and a
 * YingYeData into a string, plus two factories that choose the concrete subclass. The choice
 * depends on the paper type and on the system setting IsFenTanFeiShiShou, which is read again on
 * every call.
 */
using System;
using Com.Dalvedex.Common;
using System.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Windows.Forms;
using BarcodeLib;

namespace Com.Dalvedex.Print
{
    public abstract class YingYeReport : DanJu
    {
        public abstract string Generate(DateTime beginQueryDate, DateTime endQueryDate, YingYeData yingyeData);

        public YingYeReport() : base() { }
        public YingYeReport(IDbCommand cmd) : base(cmd) { }

        /// <summary>
        /// Any paper type other than HAS_80_CM gets a 58 variant. A setting of "0", which is also
        /// the default when it is absent, gives the plain class, and any other value gives the
        /// ForFenTan class. For example, HAS_80_CM with "1" yields YingYeReport80ForFenTan.
        /// </summary>
        public static YingYeReport GetYingYeReport(IDbCommand cmd, E_PAPER_TYPE type)
        {
            if (type == E_PAPER_TYPE.HAS_80_CM)
            {
                if (Settings.GetSystemConfig("IsFenTanFeiShiShou", "0") == "0")
                {
                    return new YingYeReport80(cmd);
                }
                else
                {
                    return new YingYeReport80ForFenTan(cmd);
                }
            }
            else
            {
                if (Settings.GetSystemConfig("IsFenTanFeiShiShou", "0") == "0")
                {
                    return new YingYeReport58(cmd);
                }
                else
                {
                    return new YingYeReport58ForFenTan(cmd);
                }

            }
        }
        /// <summary>
        /// Makes the same choice as the overload above, but uses each report's parameterless
        /// constructor instead of passing a command.
        /// </summary>
        public static YingYeReport GetYingYeReport(E_PAPER_TYPE type)
        {
            if (type == E_PAPER_TYPE.HAS_80_CM)
            {
                if (Settings.GetSystemConfig("IsFenTanFeiShiShou", "0") == "0")
                {
                    return new YingYeReport80();
                }
                else
                {
                    return new YingYeReport80ForFenTan();
                }
            }
            else
            {
                if (Settings.GetSystemConfig("IsFenTanFeiShiShou", "0") == "0")
                {
                    return new YingYeReport58();
                }
                else
                {
                    return new YingYeReport58ForFenTan();
                }

            }
        }
    }
}
