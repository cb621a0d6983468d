/*
 * Hands out sequential table-card numbers kept in local settings. GetAutoTaiKa takes the number
 * after the stored current one and wraps to the default once it passes the configured maximum. It
 * restarts at the default instead when JudgeRecalTaiKa sees that the last number was issued before
 * the current business day began. SetCurrentTaiKa stores the chosen number with a timestamp, and
 * that timestamp is what JudgeRecalTaiKa later compares. SetNextTaiKaHao checks a reported number
 * against the stored one and proposes the next.
 */
using Com.Dalvedex.Common;
using Com.Dalvedex.Data;

namespace Com.Dalvedex.Handlers
{
    /// <summary>
    /// 台卡号处理平台
    /// </summary>
    public class TaiKaHandler
    {
        #region 外部访问成员
        /// <summary>
        /// 自动分配一个台卡号
        /// 1、若时间未跨营业日，则最大台卡号依次增加1；
        /// 2、若时间跨营业日，则台卡号从默认台卡号开始
        /// 3、若默认台卡号无效，则默认台卡号为初始台卡号。
        /// </summary>
        public string GetAutoTaiKa()
        {
            int taiKaLowerBound;
            // A default setting that is not an integer falls back to 1.
            if (!int.TryParse(Settings.GetLocalSetting<string>("defaulttaikahao", "1"), out taiKaLowerBound))
            {
                taiKaLowerBound = 1;
            }
            int taiKa = taiKaLowerBound;
            // When a new business day has begun, the number restarts at the default and the stored
            // current number is ignored.
            bool judgeBusinessDay = JudgeRecalTaiKa();//时间判断是否需要重新计算
            if (!judgeBusinessDay)
            {
                if (int.TryParse(Settings.GetLocalSetting<string>("curtaikahao", "0"), out int curTaiKaValue))
                {
                    // Example: current 20, maximum 20 and default 1 give 21, which exceeds the
                    // maximum and wraps to 1; current 5 gives 6.
                    taiKa = curTaiKaValue + 1;
                    string result = Settings.GetLocalSetting<string>("maxtaikahao", "");
                    // A blank or non-integer maximum means no upper limit is applied.
                    if (!string.IsNullOrWhiteSpace(result))
                    {
                        //存在最大台卡号
                        if (int.TryParse(result, out int maxTaiKa))
                        {
                            if (taiKa > maxTaiKa) //已经超过最大台卡号
                            {
                                taiKa = taiKaLowerBound;//台卡重新从默认台卡号开始使用
                            }
                        }
                    }
                }
                else
                {
                    taiKa = taiKaLowerBound;
                }
            }

            // Every issued number is saved back, which also refreshes the timestamp read by
            // JudgeRecalTaiKa.
            SetCurrentTaiKa(taiKa.ToString());
            return taiKa.ToString();
        }
        /// <summary>
        /// 设置当前台卡
        /// </summary>
        /// <param name="taiKa">台卡号</param>
        public void SetCurrentTaiKa(string taiKa)
        {
            Settings.SetLocalSettings("curtaikahao", taiKa);
            // The time is stored in a sortable text form so that DateTime.TryParse in
            // JudgeRecalTaiKa can read it back.
            Settings.SetLocalSettings("curtaikatime", System.DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"));
        }
        /// <summary>
        /// 台卡管理评估，是否需要对台卡重新规划了，用于台卡号手机预定时的自动规划
        /// 1、录入的时间已经跨越了营业日，即需要重新自动规划台卡 
        /// 如当前时间2014年6月17日，此时录入的台卡为11号，跨越营业日的营业时间2014年6月18日5:00点，则需要自动规划台卡了
        /// </summary>
        /// <returns>是否需要重新自动规划台卡</returns>
        public bool JudgeRecalTaiKa()
        {
            bool judge = false;
            string curTaiKaTicks = Settings.GetLocalSetting<string>("curtaikatime", "");
            // start and end bound the current business day as CanBieHandler defines it; only start
            // is used here.
            CanBieHandler.Instance.GetDayIntervalBaseCanBie(out System.DateTime start, out System.DateTime end);//获取开始时间和结束时间
            // A missing or unparseable timestamp counts as no day change, so the caller keeps
            // counting up.
            if (!string.IsNullOrWhiteSpace(curTaiKaTicks) && System.DateTime.TryParse(curTaiKaTicks, out System.DateTime curTaiKaDateTime))
            {
                // Example: last number issued at 23:00, day start 05:00 today, now 06:00; the
                // stored time is before start and now is after it, so the result is true.
                if (curTaiKaDateTime.CompareTo(start) < 0)//说明跨越了营业日
                {
                    if (System.DateTime.Now.CompareTo(start) >= 0)
                    {
                        judge = true;
                    }
                }
            }

            return judge;
        }
        /// <summary>
        /// 台卡管理评估，是否需要对台卡重新规划了
        /// 判断客户所报上的台卡是否与当前台卡一致，如果一致说明需要后移一个台卡
        /// </summary>
        /// <param name="showTaiKaHao">报出的台卡号</param>
        public HandleResult SetNextTaiKaHao(string showTaiKaHao)
        {
            int taiKaHao = 0;
            HandleResult result = new HandleResult();
            // Success is always reported; the outcome lives in Data, which is an int when a next
            // number is computed and a string when the stored or default value is returned.
            result.CompleteSuccess = true;
            string curTaiKaHao = Settings.GetLocalSetting("curtaikahao", "");
            // A match with or without the trailing 号 counts as the same number, so "12" and "12号"
            // both match a stored "12".
            if (!showTaiKaHao.Equals(curTaiKaHao) && !showTaiKaHao.Equals(curTaiKaHao + "号"))
            {
                // When the reported number differs, the current number is returned as is; with no
                // current number it is the reported number (a "号" suffix dropped) plus one, or the
                // default number when that is not an integer.
                result.Data = string.IsNullOrWhiteSpace(curTaiKaHao) ? (int.TryParse(showTaiKaHao.TrimEnd('号'), out taiKaHao) ? taiKaHao + 1 : (object)Settings.GetLocalSetting("defaulttaikahao", "")) : curTaiKaHao;
                return result;
            }

            if (int.TryParse(curTaiKaHao, out taiKaHao))//当前台卡存在
            {
                string maxTaiKaStr = Settings.GetLocalSetting("maxtaikahao", "");
                int maxTaiKa = 0;
                // A blank or non-integer maximum leaves maxTaiKa at 0, which disables the wrap
                // check below.
                if (!maxTaiKaStr.Trim().Equals(""))
                {
                    int.TryParse(maxTaiKaStr, out maxTaiKa);
                }
                int nextTaiKa = int.Parse(curTaiKaHao) + 1;
                // Example: stored 12 and maximum 12 give a next number of 13, which is past the
                // maximum, so the default string is returned instead.
                if (maxTaiKa > 0 && nextTaiKa > maxTaiKa)
                {
                    string defTaiKaStr = Settings.GetLocalSetting("defaulttaikahao", "");
                    result.Data = defTaiKaStr;
                    return result;
                }
                result.Data = nextTaiKa;
            }
            else
            {
                // A stored current number that is not an integer falls back to the default
                // setting, returned as a string.
                string defTaiKaStr = Settings.GetLocalSetting("defaulttaikahao", "");
                result.Data = defTaiKaStr;
            }
            return result;

        }
        #endregion

        /// <summary>
        /// Shared instance; the class has no instance fields, and all state lives in local
        /// settings.
        /// </summary>
        public static TaiKaHandler Instance = new TaiKaHandler();
    }
}
