/*
 * Formats how long ago a local time was, in two styles, and builds a tooltip from a date.
 * GetStringRepesantation walks fixed thresholds on elapsed seconds. Description does a calendar
 * subtraction with borrowing over year, month, day, hour and minute. Description writes the days
 * of the current month into a shared static array on each call.
 */
using System;

namespace Zendedex.ConnectionManager.Common.Utils
{
    public static class DateTimeRangeExtensions
    {

        private const int SECOND = 1;
        private const int MINUTE = 60 * SECOND;
        private const int HOUR = 60 * MINUTE;
        private const int DAY = 24 * HOUR;
        private const int MONTH = 30 * DAY;

        /// <summary>
        /// These are the borrow sizes per unit pair, indexed by unit (month, day, hour, minute);
        /// index 2 is overwritten with the days in the date's month.
        /// </summary>
        private static int [] leftIdx = new int[]{0, 12, 30, 24, 60 };
        /// <summary>
        /// Entries come in pairs per unit, plural at even indexes and singular at odd ones,
        /// matching the layout of the count array in Description.
        /// </summary>
        private static string[] suffix = new string[] { " years", " year", " months", " month", " days", " day", " hours", " hour", " minutes", " minute"};

        public static string GetStringRepesantation(this DateTime timeRange)
        {
            long tmpDate = (DateTime.Now - timeRange).Ticks;
            // Future times are clamped to zero elapsed, so they report "0 seconds ago".
            if(tmpDate < 0)
            {
                tmpDate = 0;
            }
            TimeSpan ts = new TimeSpan(tmpDate);
            double delta = Math.Abs(ts.TotalSeconds);

            if (delta < 1 * MINUTE)
                return ts.Seconds == 1 ? "one second ago" : ts.Seconds.ToString() + " seconds ago";

            if (delta < 2 * MINUTE)
                return "a minute ago";

            if (delta < 45 * MINUTE)
                return ts.Minutes.ToString() + " minutes ago";

            if (delta < 90 * MINUTE)
                return "an hour ago";

            if (delta < 24 * HOUR)
                return  ts.Hours.ToString() + " hours ago";

            if (delta < 48 * HOUR)
                return "yesterday";

            if (delta < 30 * DAY)
                return ts.Days.ToString() + " days ago";

            // Months use 30-day blocks, so 100 days gives floor(100/30)=3, "3 months ago". Past
            // 360 days years begin, and 362 days gives 0 years, reported as "one year ago".
            if (delta < 12 * MONTH)
            {
                int months = Convert.ToInt32(Math.Floor((double)ts.Days / 30.0));
                return months <= 1 ? "one month ago" : months.ToString() + " months ago";
            }
            else
            {
                int years = Convert.ToInt32(Math.Floor((double)ts.Days / 365.0));
                return years <= 1 ? "one year ago" : years.ToString() + " years ago";
            }
        }

        public static string Description(this DateTime date)
        {
            DateTime now = DateTime.Now;
            leftIdx[2] = DateTime.DaysInMonth(date.Year, date.Month);

            int[] t = new int[] { now.Year, date.Year, now.Month, date.Month, now.Day, date.Day, now.Hour, date.Hour, now.Minute, date.Minute };

            // Even slots now hold now-minus-date for each unit; odd slots still hold the date's
            // parts.
            for (int k = 0; k < 10; k += 2)
                t[k] -= t[k + 1];

            for (int i = 2; i < 10; i += 2)
                if (t[i] < 0)
                {
                    // A negative unit borrows from the next larger positive unit. Failing that, it
                    // borrows from two units up, and the skipped unit receives its size minus one.
                    // For example, 10:05 against 9:50 gives hour 1 and minute -45, which becomes
                    // hour 0 and minute 15, so the result is "15 minutes ago".
                    int j = t[i - 2] > 0 ? 2
                        : i >= 4 && t[i - 4] > 0 ? 4
                        : i + 1;

                    if (j <= i)
                        t[i - j]--;
                    if (j == 4)
                        t[i - 2] += leftIdx[(i - 2) / 2] - 1;
                    t[i] += leftIdx[i / 2];
                }

            for (int i = 0; i < 10; i += 2)
            {
                // A count of exactly 1 moves to the singular slot, and counts of 0 or less clear
                // both slots.
                t[i + 1] = t[i] == 1 ? 1 : 0;
                t[i] = t[i] > 1 ? t[i] : 0;
            }

            for (int i = 0; i < 10; i++)
                if (t[i] > 0)
                {
                    // The first non-zero slot is the largest unit. It is paired with the next unit
                    // down, and years with no months fall back to days.
                    int k = i - (i % 2) + 2;
                    k = k < 10 && t[k] > 0 ? k : k < 9 && t[k + 1] > 0 ? k + 1 : -1;
                    if (k < 0 && i < 2)
                        k = t[4] > 0 ? 4 : t[5] > 0 ? 5 : -1;
                    if (k < 0)
                        return t[i] + suffix[i] + " ago";
                    return t[i] + suffix[i] + " " + t[k] + suffix[k] + " ago";
                }

            return "few seconds ago";
        }

        public static string Tooltip(this DateTime date)
        {
            // The general short format is followed by a blank line, then the local time, with the
            // time zone name appended directly after the seconds and AM/PM text.
            return date.ToString("g") + Environment.NewLine + Environment.NewLine + date.ToLocalTime().ToString("M/d/yyyy h:mm:ss tt") + TimeZoneInfo.Local.DisplayName;
        }
    }
}
