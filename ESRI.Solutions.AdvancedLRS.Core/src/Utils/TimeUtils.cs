using System;
using System.Collections.Generic;

namespace ESRI.Solutions.AdvancedLRS.Core.Utils
{
    public static class TimeUtils
    {
        public static DateTime Min(DateTime date1, DateTime date2)
        {
            if (date1 < date2)
                return date1;
            return date2;
        }

        public static DateTime Max(DateTime date1, DateTime date2)
        {
            if (date1 > date2)
                return date1;
            return date2;
        }

        /// <summary>
        /// Half-open range [from, to). A null bound is unbounded. With from = Jan 1 and to = Jan 2,
        /// Jan 1 is inside and Jan 2 is outside.
        /// </summary>
        public static bool ContainsViewDate(DateTime? fromDate, DateTime? toDate, DateTime viewDate)
        {
            if (!fromDate.HasValue)
                fromDate = DateTime.MinValue;
            if (!toDate.HasValue)
                toDate = DateTime.MaxValue;

            return (fromDate <= viewDate && viewDate < toDate);
        }

        #region "min/max from and to dates"

        /// <summary>
        /// Returns the minimum value found within the <see cref="dates"/>. If the collection is empty, the method returns
        /// <see cref="returnValueIfEmpty"/> (which defaults to <c>null</c>).
        /// </summary>
        public static DateTime? MinFromDate(IEnumerable<DateTime?> dates, DateTime? returnValueIfEmpty = null)
        {
            return FindExtreme(dates, returnValueIfEmpty, (accum, val) => val.CompareFromDates(accum) < 0);
        }

        /// <summary>
        /// Returns the maximum value found within the <see cref="dates"/>. If the collection is empty, the method returns
        /// <see cref="returnValueIfEmpty"/> (which defaults to <c>null</c>).
        /// </summary>
        public static DateTime? MaxFromDate(IEnumerable<DateTime?> dates, DateTime? returnValueIfEmpty = null)
        {
            return FindExtreme(dates, returnValueIfEmpty, (accum, val) => val.CompareFromDates(accum) > 0);
        }

        /// <summary>
        /// Returns the minimum value found within the <see cref="dates"/>. If the collection is empty, the method returns
        /// <see cref="returnValueIfEmpty"/> (which defaults to <c>null</c>).
        /// </summary>
        public static DateTime? MinToDate(IEnumerable<DateTime?> dates, DateTime? returnValueIfEmpty = null)
        {
            return FindExtreme(dates, returnValueIfEmpty, (accum, val) => val.CompareToDates(accum) < 0);
        }

        /// <summary>
        /// Returns the maximum value found within the <see cref="dates"/>. If the collection is empty, the method returns
        /// <see cref="returnValueIfEmpty"/> (which defaults to <c>null</c>).
        /// </summary>
        public static DateTime? MaxToDate(IEnumerable<DateTime?> dates, DateTime? returnValueIfEmpty = null)
        {
            return FindExtreme(dates, returnValueIfEmpty, (accum, val) => val.CompareToDates(accum) > 0);
        }

        private static DateTime? FindExtreme(
            IEnumerable<DateTime?> dates,
            DateTime? returnValueIfEmpty,
            Func<DateTime?, DateTime?, bool> isExtremeFunc)
        {
            // A null sequence throws. An empty one returns returnValueIfEmpty.
            if (dates == null) throw new ArgumentNullException("dates");

            var retVal = returnValueIfEmpty;

            var first = true;
            foreach (var thisDate in dates)
            {
                // The first element is always taken, so returnValueIfEmpty never competes with
                // real values. MinFromDate([Mar, Jan], Feb) gives Jan, not Feb. The comparisons
                // are strict, so on ties the earlier element is kept.
                if (first || isExtremeFunc(retVal, thisDate))
                    retVal = thisDate;
                first = false;
            }

            return retVal;
        }

        #endregion

        #region "DateTime extension methods"

        public static long ToUtcMilliseconds(this DateTime date)
        {
            // The epoch takes the input's Kind and no time-zone conversion is done, so a Local
            // date is measured against local midnight. The cast truncates fractional milliseconds;
            // 1970-01-02 00:00 gives 86,400,000.
            var epoch = new DateTime(1970, 1, 1, 0, 0, 0, date.Kind);
            return (long)(date - epoch).TotalMilliseconds;
        }

        #endregion
    }
}
