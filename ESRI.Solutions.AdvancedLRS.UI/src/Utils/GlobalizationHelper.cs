/*
 * Reads the current thread's cultures to set right-to-left layout on Windows Forms controls and to
 * build and parse date strings. Layout direction comes from CurrentUICulture while date patterns
 * come from CurrentCulture, so the two can disagree when those cultures differ.
 */
using System;
using System.Windows.Forms;

namespace ESRI.Solutions.AdvancedLRS.UI.Utils
{
    public static class GlobalizationHelper
    {
        public static void SetRightToLeft(this Control control)
        {
            control.RightToLeft = IsRightToLeft() ? RightToLeft.Yes : RightToLeft.No;
        }

        public static void SetRightToLeft(ErrorProvider provider)
        {
            provider.RightToLeft = IsRightToLeft();
        }

        public static bool IsRightToLeft()
        {
            return System.Threading.Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft;
        }

        public static string GetDateFormat()
        {
            return System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern;
        }

        public static string GetCustomFormat()
        {
            var dateFormatInfo = System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat;
            // In a right-to-left UI the long time pattern comes first, then the short date,
            // separated by one space; otherwise the date leads.
            return IsRightToLeft() ? dateFormatInfo.LongTimePattern + " " + dateFormatInfo.ShortDatePattern
                                   : dateFormatInfo.ShortDatePattern + " " + dateFormatInfo.LongTimePattern;
        }

        public static bool TryParse(string dateString, out DateTime dt)
        {
            var ci = System.Threading.Thread.CurrentThread.CurrentCulture;
            var dateFormatInfo = ci.DateTimeFormat;

            // Parsing is exact: the string must match the short date pattern alone, or the short
            // date followed by a space and the long time pattern; if both fail, false is returned
            // and dt holds the default value.
            return DateTime.TryParseExact(dateString, dateFormatInfo.ShortDatePattern, ci,
                                          System.Globalization.DateTimeStyles.None, out dt)
                       ||
                   DateTime.TryParseExact(dateString,
                                          dateFormatInfo.ShortDatePattern + " " + dateFormatInfo.LongTimePattern, ci,
                                          System.Globalization.DateTimeStyles.None, out dt);
        }
    }
}
