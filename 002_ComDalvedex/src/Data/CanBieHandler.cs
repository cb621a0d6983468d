/*
 * Resolves meal periods (BaseCanBie entries read from BaseDataHandler.Instance.GetBaseCanBieList)
 * against clock time. The StartTime of the first entry in that list marks where a business day
 * begins. GetCanBieDate maps any moment onto that business date, and the interval methods build on
 * it to produce begin/end ranges for a whole business day or for the period running now. Every
 * method rereads the list, and the handler keeps no state of its own beyond the shared Instance.
 */
namespace Com.Dalvedex.Data
{
    using Com.Dalvedex.Common;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;

    public class CanBieHandler
    {
        /// <summary>
        /// The handler has no instance fields, so every caller can share this one object.
        /// </summary>
        public static CanBieHandler Instance =new CanBieHandler();

        /// <summary>
        /// 根据餐别ID获取餐别
        /// </summary>
        /// <param name="canBieID"></param>
        /// <returns></returns>
        public BaseCanBie GetBaseCanBie(string canBieID)
        {
            // Compares UIDs with ordinal string equality, and the first match in list order wins.
            var datas = BaseDataHandler.Instance.GetBaseCanBieList().Where(o => string.Equals(o.UID, canBieID)).ToList();
            if (datas.Count>0)
            {
                return datas.First();
            }
            return null;
        }

        /// <summary>
        /// 获取餐别的日期
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public DateTime GetCanBieDate(DateTime time)
        {
            var list = BaseDataHandler.Instance.GetBaseCanBieList();
            if (list.Count <= 0)
            {
                return time.Date;
            }
            // Only the first entry's start time matters here. For example, with a start of 06:00,
            // a moment at 03:00 falls before that day's 06:00 and maps to the previous date, while
            // 07:00 maps to the same date.
            var start = list.First().StartTime.TimeOfDay;
            DateTime beginTime = DateTime.Parse(time.ToString("yyyy-MM-dd") + " " + start.Hours+":" + start.Minutes + ":" + start.Seconds);
            if (time.CompareTo(beginTime) < 0)
            {
                return beginTime.AddDays(-1).Date;
            }
            return beginTime.Date;
        }

        public BaseCanBie GetCurrentCanBieByTime(DateTime time)
        {
            // Formatting and reparsing drops the milliseconds, so the comparisons below work on
            // whole seconds.
            DateTime curTime = DateTime.Parse(time.ToString("yyyy-MM-dd HH:mm:ss"));
            List<BaseCanBie> ls = BaseDataHandler.Instance.GetBaseCanBieList();
            BaseCanBie canBie = null;
            foreach (var item in ls)
            {
                // Both bounds are pinned to today's date, but only their TimeOfDay is compared, so
                // which day they land on does not change the result.
                DateTime beginTime = DateTime.Parse(DateTime.Now.ToString("yyyy-MM-dd") + " " + item.StartTime.ToString("HH:mm:ss"));
                DateTime endTime = DateTime.Parse(DateTime.Now.ToString("yyyy-MM-dd") + " " + item.EndTime.ToString("HH:mm:ss"));
                // A start later than the end means the period wraps past midnight. For
                // 22:00-02:00, 23:00 and 01:00 match, while 03:00 is both before 22:00 and after
                // 02:00 and is skipped. The bounds are inclusive in both branches, and the first
                // entry in list order that matches is returned.
                if (beginTime.CompareTo(endTime) > 0)
                {
                    //说明范围跨度存在 第二天 如7:00-2.00
                    if (TimeSpan.Compare(curTime.TimeOfDay, beginTime.TimeOfDay) < 0 && TimeSpan.Compare(curTime.TimeOfDay, endTime.TimeOfDay) > 0)
                    {//说明不是这个餐段的时间
                        continue;
                    }
                    else
                    {
                        canBie = item;
                        break;
                    }
                }
                else
                {
                    if (TimeSpan.Compare(curTime.TimeOfDay, beginTime.TimeOfDay) >= 0 && TimeSpan.Compare(curTime.TimeOfDay, endTime.TimeOfDay) <= 0)
                    {
                        canBie = item;
                        break;
                    }
                }
            }
            // Returns null when no entry covers the time, including when the list is empty.
            if (!object.Equals(canBie, null))
            {
                return canBie;
            }
            return null;
        }




        public BaseCanBie GetCurrentCanBie()
        {

            return GetCurrentCanBieByTime(DateTime.Now);
        }


        /// <summary>
        /// Wraps the interval for the current business date into a HandleResult whose Data is JSON
        /// with Begin and End. The result fails when the list is empty.
        /// </summary>
        public HandleResult GetDayIntervalBaseCanBieExtra()
        {
            HandleResult rs = new HandleResult();
            DateTime canBieDate = GetCanBieDate(DateTime.Now);
            if (GetDayIntervalBaseCanBie(canBieDate,out DateTime begin, out DateTime end))
            {
                rs.CompleteSuccess = true;
                rs.Data = JsonTool.Serialize(new { Begin = begin, End = end });
            }
            else
            {
                rs.SetFail("获取餐别失败");
            }
            return rs;
        }

        public bool GetDayIntervalBaseCanBie(out DateTime begin,out DateTime end)
        {
            DateTime canBieDate = GetCanBieDate(DateTime.Now);
            return GetDayIntervalBaseCanBie(canBieDate,out begin,out end);
        }

        /// <summary>
        /// Uses the calendar date, not the business date. At 03:00 with a 06:00 day start, this
        /// gives today 06:00 to tomorrow 05:59:59, whereas the overload above gives the range
        /// starting yesterday.
        /// </summary>
        public bool GetDayIntervalBaseCanBieToday(out DateTime begin, out DateTime end)
        {
            return GetDayIntervalBaseCanBie(DateTime.Today, out begin, out end);
        }

        public bool GetDayIntervalBaseCanBie(DateTime selectDate,out DateTime begin, out DateTime end)
        {
            // begin and end default to the whole calendar day, so the out values are set even when
            // false is returned.
            begin = selectDate.Date;
            end = DateTime.Parse(selectDate.ToString("yyyy-MM-dd  ") + "23:59:59");
            var list = BaseDataHandler.Instance.GetBaseCanBieList();
            if (list.Count <= 0)
            {
                return false;
            }
            var first = list.First();
            // With a first start of 06:00 and date D, the range is D 06:00:00 to D+1 05:59:59, one
            // second short of the next business day.
            begin = DateTime.Parse(selectDate.ToString("yyyy-MM-dd") + " " + first.StartTime.ToString("HH:mm:ss"));
            DateTime d = selectDate.AddDays(1);
            end = DateTime.Parse(d.ToString("yyyy-MM-dd") + " " + first.StartTime.ToString("HH:mm:ss"));
            end = end.AddSeconds(-1);
            return true;
           
           
        }

        public bool GetCurIntervalBaseCanBie(out string canBieID, out DateTime begin, out DateTime end)
        {
            // On failure the outputs stay as an empty ID and the current time for both bounds.
            canBieID = "";
            begin = DateTime.Now;
            end = DateTime.Now;
           
            BaseCanBie curBaseCanbie = CanBieHandler.Instance.GetCurrentCanBie();
            if (object.Equals(curBaseCanbie, null)) { return false; }
            DateTime canBieDate = GetCanBieDate(DateTime.Now);
            canBieID = curBaseCanbie.UID;
            // Both bounds are placed on the business date. A wrapping period such as 22:00-02:00
            // on date D becomes D 22:00 to D+1 02:00.
            begin = DateTime.Parse(canBieDate.ToString("yyyy-MM-dd") + " " + curBaseCanbie.StartTime.ToString("HH:mm:ss"));
            end = DateTime.Parse(canBieDate.ToString("yyyy-MM-dd") + " " + curBaseCanbie.EndTime.ToString("HH:mm:ss"));
            if (begin.CompareTo(end) > 0)
            {
                end = end.AddDays(1);
            }
            return true;
        }


        public DateTime GetCanBieStartTimeToday()
        {
            DateTime date = GetCanBieDate(DateTime.Now);
            return GetCanBieStartTime(date);
        }

        public DateTime GetCanBieEndTimeToday()
        {
            DateTime date = GetCanBieDate(DateTime.Now);
            return GetCanBieEndTime(date);
        }


        /// <summary>
        /// Start of the business day for the given date. With no entries it falls back to midnight.
        /// </summary>
        public DateTime GetCanBieStartTime(DateTime date)
        {
            var list = BaseDataHandler.Instance.GetBaseCanBieList();
            if (list.Count <= 0)
            {
                return date.Date;
            }
            var first = list.First();
            DateTime beginTime = DateTime.Parse(date.ToString("yyyy-MM-dd")  + " " +first.StartTime.ToString("HH:mm:ss"));
            return beginTime;
        }
        /// <summary>
        /// Mirrors the end calculation in GetDayIntervalBaseCanBie: the next day's start minus one
        /// second, or 23:59:59 of the same date when the list is empty.
        /// </summary>
        public DateTime GetCanBieEndTime(DateTime date)
        {
            var list = BaseDataHandler.Instance.GetBaseCanBieList();
            if (list.Count <= 0)
            {
                return DateTime.Parse(date.ToString("yyyy-MM-dd  ") + "23:59:59");
            }
            var first = list.First();
            var d = date.AddDays(1);
            var time = DateTime.Parse(d.ToString("yyyy-MM-dd") + " " + first.StartTime.ToString("HH:mm:ss"));
            time = time.AddSeconds(-1);
            return time;
           
        }
    }
}
