/*
 * Turns a TimeRange choice into an expiration moment measured from currentDate. Fixed spans are
 * added to currentDate and keep its Kind, while the end-of-day choices build 23:59:59 on the
 * current or next calendar day.
 */
using System;
using Zendedex.ConnectionManager.Common.Constants;

namespace Zendedex.ConnectionManager.Common.Utils
{
    public static class TimeRangeExtensions
    {
        public static DateTime GetExpirationDate(this TimeRange timeRange, DateTime currentDate)
        {
            // Any TimeRange value not listed below returns this current local time rather than a
            // value based on currentDate; QuickPick returns currentDate unchanged.
            DateTime result=DateTime.Now;
            switch (timeRange)
            {
                case TimeRange.QuickPick:
                    result = currentDate;
                    break;
                case TimeRange.Minutes30:
                    result = currentDate.AddMinutes(30);
                    break;
                case TimeRange.OneHour:
                    result = currentDate.AddHours(1);
                    break;
                case TimeRange.FourHours:
                    result = currentDate.AddHours(4);
                    break;
                case TimeRange.EightHours:
                    result = currentDate.AddHours(8);
                    break;
                case TimeRange.EndOfDay:
                    //EOD => today's EOD
                    result = new DateTime(currentDate.Year, currentDate.Month, currentDate.Day, 23, 59, 59, DateTimeKind.Utc);
                    break;
                case TimeRange.Hours24:
                    result = currentDate.AddHours(24);
                    break;
                case TimeRange.EndOfNextDay:
                    //Next EOD => tomorrow's EOD
                    var nextDay = currentDate.AddDays(1);
                    result = new DateTime(nextDay.Year, nextDay.Month, nextDay.Day, 23, 59, 59, DateTimeKind.Utc);
                    break;
                case TimeRange.OneWeek:
                    result = currentDate.AddDays(7);
                    break;
                case TimeRange.OneMonth:
                    // AddMonths clamps to the last valid day; for example, 31 January becomes 28
                    // or 29 February.
                    result = currentDate.AddMonths(1);
                    break;
                case TimeRange.EndOfDayLocal:
                    // Here 23:59:59 is local time converted to UTC; for example, in a UTC+2 zone
                    // it becomes 21:59:59 UTC on the same day.
                    result = new DateTime(currentDate.Year, currentDate.Month, currentDate.Day, 23, 59, 59, DateTimeKind.Local).ToUniversalTime();
                    break;
                case TimeRange.EndOfNextDayLocal:
                    var nextDayLocal = currentDate.AddDays(1);
                    result = new DateTime(nextDayLocal.Year, nextDayLocal.Month, nextDayLocal.Day, 23, 59, 59, DateTimeKind.Local).ToUniversalTime();
                    break;
            }

            return result;
        }
    }
}
