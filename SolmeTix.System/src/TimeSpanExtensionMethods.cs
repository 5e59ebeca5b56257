/*
 * Formats TimeSpan values as text in three styles: a list of only the non-zero day, hour, minute
 * and second parts, a list that always shows all four parts, and an hours:minutes:seconds string.
 */
namespace System
{
    public static class TimeSpanExtensionMethods
    {
        public static string ToReadableString(this TimeSpan span)
        {
            string fmt = "{0}{1}{2}{3}";
            // Tests use the absolute Duration() but print the signed component, so minus two days
            // gives "-2 days, ".
            var dayPart = span.Duration().Days > 0 ? string.Format("{0:0} day{1}, ", span.Days, span.Days == 1 ? string.Empty : "s") : string.Empty;
            var hourPart = span.Duration().Hours > 0 ? string.Format("{0:0} hour{1}, ", span.Hours, span.Hours == 1 ? string.Empty : "s") : string.Empty;
            var minutePart = span.Duration().Minutes > 0 ? string.Format("{0:0} minute{1}, ", span.Minutes, span.Minutes == 1 ? string.Empty : "s") : string.Empty;
            var secondPart = span.Duration().Seconds > 0 ? string.Format("{0:0} second{1}", span.Seconds, span.Seconds == 1 ? string.Empty : "s") : string.Empty;
            var formatted = string.Format(fmt, dayPart, hourPart, minutePart, secondPart);
            // Drops the separator left by the last printed part, e.g. 1 day and 5 minutes gives "1
            // day, 5 minutes".
            if (formatted.EndsWith(", ")) formatted = formatted.Substring(0, formatted.Length - 2);
            // Reached when every part is zero, such as for sub-second spans.
            if (string.IsNullOrEmpty(formatted)) formatted = "0 seconds";
            return formatted;
        }

        public static string ToReadableFullDescriptionString(this TimeSpan span)
        {
            string fmt = "{0}{1}{2}{3}";
            // Because Duration() parts are never negative, each part is printed, e.g. 90 seconds
            // gives "0 days, 0 hours, 1 minute, 30 seconds".
            var dayPart = span.Duration().Days >= 0 ? string.Format("{0:0} day{1}, ", span.Days, span.Days == 1 ? string.Empty : "s") : string.Empty;
            var hourPart = span.Duration().Hours >= 0 ? string.Format("{0:0} hour{1}, ", span.Hours, span.Hours == 1 ? string.Empty : "s") : string.Empty;
            var minutePart = span.Duration().Minutes >= 0 ? string.Format("{0:0} minute{1}, ", span.Minutes, span.Minutes == 1 ? string.Empty : "s") : string.Empty;
            var secondPart = span.Duration().Seconds >= 0 ? string.Format("{0:0} second{1}", span.Seconds, span.Seconds == 1 ? string.Empty : "s") : string.Empty;
            var formatted = string.Format(fmt, dayPart, hourPart, minutePart, secondPart);
            if (formatted.EndsWith(", ")) formatted = formatted.Substring(0, formatted.Length - 2);
            if (string.IsNullOrEmpty(formatted)) formatted = "0 seconds";
            return formatted;
        }

        public static string ToReadableShortDescriptionString(this TimeSpan span)
        {
            // The int cast truncates TotalHours, folding days into hours, and fields are not
            // zero-padded: 1 day 2:03:04 gives "26:3:4".
            return string.Format("{0}:{1}:{2}", (int) span.TotalHours, span.Minutes, span.Seconds);
        }
    }
}
