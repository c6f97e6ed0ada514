/*
 * Formats a DateTime as English relative-age text such as "5 minutes ago", measured against the
 * local clock. Convert unboxes the value, so it must be a DateTime, and passes it to conv. conv
 * compares the elapsed seconds with thresholds built from the SECOND to MONTH constants. Future
 * times count as zero elapsed.
 */
using System;
using System.Linq;
using System.Windows.Data;

namespace Zendedex.ConnectionManager.Wpf.Converters
{
    internal class DateTimeToRangeStringConverter : IValueConverter
    {
        const int SECOND = 1;
        const int MINUTE = 60 * SECOND;
        const int HOUR = 60 * MINUTE;
        const int DAY = 24 * HOUR;
        /// <summary>
        /// A month is a fixed 30 days, so the 12 * MONTH threshold is 360 days.
        /// </summary>
        const int MONTH = 30 * DAY;

        public DateTimeToRangeStringConverter()
        {
            //do nothing
        }
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var date = (DateTime)value;

            return conv(date);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }

        private string conv(DateTime from)
        {
            var ticks = DateTime.Now.Ticks - from.Ticks;

            if (ticks < 0)
            {
                // Clamping keeps future dates at "0 seconds ago" instead of producing a negative
                // span.
                ticks = 0;
            }

            TimeSpan ts = new TimeSpan(ticks);
            double delta = Math.Abs(ts.TotalSeconds);

            // The thresholds are checked in rising order, and the first match wins. For example,
            // 100 seconds falls under 120 and gives "a minute ago", while 50 minutes is 3000
            // seconds, which falls under 5400 and gives "an hour ago".
            if (delta < 1 * MINUTE)
                return ts.Seconds == 1 ? "one second ago" : ts.Seconds + " seconds ago";
            if (delta < 2 * MINUTE)
                return "a minute ago";
            if (delta < 45 * MINUTE)
                return ts.Minutes + " minutes ago";
            if (delta < 90 * MINUTE)
                return "an hour ago";
            if (delta < 24 * HOUR)
                return ts.Hours + " hours ago";
            if (delta < 48 * HOUR)
                return "yesterday";
            if (delta < 30 * DAY)
                return ts.Days + " days ago";
            if (delta < 12 * MONTH)
            {
                // Days are floored to whole 30-day months. For example, 200 days gives 6 months.
                int months = System.Convert.ToInt32(Math.Floor((double)ts.Days / 30));
                return months <= 1 ? "one month ago" : months + " months ago";
            }
            else
            {
                // From 360 days on, whole 365-day years are used, so 400 days gives "one year
                // ago". Spans of 360 to 364 days floor to 0, which the <= 1 test also reports as
                // one year.
                int years = System.Convert.ToInt32(Math.Floor((double)ts.Days / 365));
                return years <= 1 ? "one year ago" : years + " years ago";
            }
        }
    }
}
