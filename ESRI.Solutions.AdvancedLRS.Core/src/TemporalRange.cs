using System;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using System.Collections.Generic;
using System.Linq;

namespace ESRI.Solutions.AdvancedLRS.Core
{
    /// <summary>
    /// DateTime.MinValue and DateTime.MaxValue stand for an open start and an open end. The dates
    /// are public mutable fields. Ordering is by FromDate, then ToDate.
    /// </summary>
    public class TemporalRange : IComparable<TemporalRange>, IEquatable<TemporalRange>
    {
        public DateTime FromDate;
        public DateTime ToDate;

        /// <summary>
        /// Null maps to MinValue, and MinValue reads back as null.
        /// </summary>
        public DateTime? NullableFromDate
        {
            get { return FromDate == DateTime.MinValue ? null : (DateTime?)FromDate; }
            set { FromDate = value ?? DateTime.MinValue; }
        }

        public DateTime? NullableToDate
        {
            get { return ToDate == DateTime.MaxValue ? null : (DateTime?)ToDate; }
            set { ToDate = value ?? DateTime.MaxValue; }
        }

        /// <summary>
        /// The default range is unbounded at both ends.
        /// </summary>
        public TemporalRange()
        {
            FromDate = DateTime.MinValue;
            ToDate = DateTime.MaxValue;
        }

        public TemporalRange(TemporalRange copyFrom)
            : this()
        {
            if (copyFrom != null)
            {
                FromDate = copyFrom.FromDate;
                ToDate = copyFrom.ToDate;
            }
        }

        /// <summary>
        /// No validation is done, so FromDate may exceed ToDate.
        /// </summary>
        public TemporalRange(DateTime fromDate, DateTime toDate)
        {
            FromDate = fromDate;
            ToDate = toDate;
        }

        public TemporalRange(DateTime? fromDate, DateTime? toDate)
        {
            FromDate = fromDate ?? DateTime.MinValue;
            ToDate = toDate ?? DateTime.MaxValue;
        }

        #region IComparable Members
        public int CompareTo(TemporalRange other)
        {
            if (other == null) return 1;

            // First check the from dates
            if (FromDate != other.FromDate)
                return FromDate.CompareTo(other.FromDate);

            // In the unfortunate (but common) case that the from dates are the same so
            // move on to the comparison of the to dates.
            return ToDate.CompareTo(other.ToDate);
        }
        #endregion

        public bool Equals(TemporalRange other)
        {
            if (other == null) return false;

            return FromDate == other.FromDate && ToDate == other.ToDate;
        }

        /// <summary>
        /// Equal ranges give equal hashes, as Equals requires.
        /// </summary>
        public override int GetHashCode()
        {
            return FromDate.GetHashCode() ^ ToDate.GetHashCode();
        }

        public override bool Equals(Object obj)
        {
            var otherTemporalRange = obj as TemporalRange;
            if (otherTemporalRange == null) return false;

            return Equals(otherTemporalRange);
        }

        /// <summary>
        /// Reversed dates are swapped in place on both this and the argument. The comparison is
        /// strict, so [1,3) and [3,5) do not intersect. A zero-length range never intersects
        /// anything.
        /// </summary>
        public bool Intersects(TemporalRange secondRange)
        {
            if (secondRange == null) return false;

            if (FromDate > ToDate) Utils.ExtensionMethods.Swap(ref FromDate, ref ToDate);
            if (secondRange.FromDate > secondRange.ToDate) Utils.ExtensionMethods.Swap(ref secondRange.FromDate, ref secondRange.ToDate);

            return FromDate < secondRange.ToDate && secondRange.FromDate < ToDate;
        }
    }

    public static class TemporalRangeExtension
    {
        /// <summary>
        /// The first pass expects the list sorted by FromDate. An unsorted list fails the check
        /// even without overlaps. Otherwise the list is rebuilt from every boundary date. Each span
        /// between neighbouring dates is kept if some input covers it. [1,5) and [3,8) become
        /// [1,3), [3,5), [5,8). Gaps and empty or inverted ranges drop out, and the result is
        /// sorted.
        /// </summary>
        public static void NormalizeTemporalRanges(this List<TemporalRange> inputRanges)
        {
            if (inputRanges.IsEmpty()) return;

            bool shouldAbort = true;
            TemporalRange previousRange = null;
            foreach (var range in inputRanges)
            {
                // Range Should be valid
                if ((range.FromDate >= range.ToDate) ||
                    // Range should not overlap any other ranges
                    (previousRange != null && range.FromDate < previousRange.ToDate))
                {
                    // Reaching this means normalization is needed.
                    shouldAbort = false;
                    break;
                }

                previousRange = range;
            }

            // We don't need to normalize, as everything is valid.
            if (shouldAbort) return;

            // Get the entire temporalRange by finding the min & max dates
            var uniqueDateList = new HashSet<DateTime>();
            foreach (var range in inputRanges)
            {
                if (range.FromDate >= range.ToDate) continue;
                uniqueDateList.Add(range.FromDate);
                uniqueDateList.Add(range.ToDate);
            }

            var sortedDates = uniqueDateList.ToList();
            sortedDates.Sort();

            var normalizedRanges = new List<TemporalRange>();

            for (int i = 0; i < sortedDates.Count - 1; i++)
            {
                var startDate = sortedDates[i];
                var endDate = sortedDates[i + 1];

                // An inverted range can never satisfy this, since startDate < endDate.
                if (inputRanges.Exists(range => range.FromDate <= startDate && range.ToDate >= endDate))
                {
                    normalizedRanges.Add(new TemporalRange(startDate, endDate));
                }
            }

            inputRanges.Clear();
            inputRanges.AddRange(normalizedRanges);
        }

        /// <summary>
        /// No range is added. Existing ranges are only split at each boundary of the additional
        /// ranges. Null, empty and inverted additional ranges are skipped.
        /// </summary>
        public static void MergeTemporalRanges(this List<TemporalRange> inputRanges, List<TemporalRange> additionalRanges)
        {
            if (inputRanges.IsEmpty() || additionalRanges.IsEmpty()) return;

            foreach (var addRange in additionalRanges)
            {
                if (addRange == null || addRange.FromDate >= addRange.ToDate) continue;

                // Split on the start and end point to facilitate the merge.
                SplitRanges(inputRanges, addRange.FromDate);
                // Runs after the FromDate split, so it finds whichever piece now holds ToDate.
                SplitRanges(inputRanges, addRange.ToDate);
            }
        }

        public static void MergeTemporalRange(this List<TemporalRange> inputRanges, TemporalRange additionalRange)
        {
            if (inputRanges.IsEmpty() || additionalRange == null) return;

            if (additionalRange.FromDate >= additionalRange.ToDate) return;

            // Split on the start and end point to facilitate the merge.
            SplitRanges(inputRanges, additionalRange.FromDate);
            SplitRanges(inputRanges, additionalRange.ToDate);
        }

        /// <summary>
        /// Works on a new list, so the caller's sequence is left unchanged.
        /// </summary>
        public static List<TemporalRange> Normalize(this IEnumerable<TemporalRange> inputRanges)
        {
            var outputRanges = new List<TemporalRange>(inputRanges.Safe());

            NormalizeTemporalRanges(outputRanges);
            return outputRanges;
        }

        /// <summary>
        /// Lazy. extent must not be null. Kept ranges strictly overlap extent and are trimmed to
        /// it. Intersects may swap reversed dates in both.
        /// </summary>
        public static IEnumerable<TemporalRange> Clip(this IEnumerable<TemporalRange> inputRanges, TemporalRange extent)
        {
            return from tr in inputRanges.Safe()
                   where extent.Intersects(tr)
                   let clippedFromDate = TimeUtils.Max(extent.FromDate, tr.FromDate)
                   let clippedToDate = TimeUtils.Min(extent.ToDate, tr.ToDate)
                   select new TemporalRange(clippedFromDate, clippedToDate);
        }

        /// <summary>
        /// Ascending and deduplicated. Open ranges contribute MinValue or MaxValue.
        /// </summary>
        public static List<DateTime> GetUniqueDates(this IEnumerable<TemporalRange> inputRanges)
        {
            return (from range in inputRanges.Safe()
                    where range != null
                    from rangeDate in new DateTime[] { range.FromDate, range.ToDate }
                    select rangeDate
                   ).Distinct().OrderBy(date => date).ToList();
        }

        /// <summary>
        /// GetOverlaps will return all then ranges that intersect with the TemporalRange.
        /// includeBoundaries = true implies that edge overlapping is considered as an overlap event.
        /// [------------], [--------] : No Overlap in either case
        /// [------------|-----------], includeBoundaty = false : No overlap
        /// [------------|-----------], includeBoundaty = true : Overlap
        /// </summary>
        public static List<TemporalRange> GetOverlaps(this IEnumerable<TemporalRange> inputRanges, TemporalRange overlapFilter, bool includeBoundaries = true)
        {
            if (overlapFilter == null) return new List<TemporalRange>();

            return GetOverlaps(inputRanges, overlapFilter.FromDate, overlapFilter.ToDate, includeBoundaries);
        }

        /// <summary>
        /// GetOverlaps will return all then ranges that intersect with the range [fromDate, toDate].
        /// includeBoundaries = true implies that edge overlapping is considered as an overlap event.
        /// [------------], [--------] : No Overlap in either case
        /// [------------|-----------], includeBoundaty = false : No overlap
        /// [------------|-----------], includeBoundaty = true : Overlap
        /// </summary>
        public static List<TemporalRange> GetOverlaps(this IEnumerable<TemporalRange> inputRanges, DateTime fromDate, DateTime toDate, bool includeBoundaries = true)
        {
            // A null sequence gives an empty list, never null.
            if (inputRanges == null) return new List<TemporalRange>();

            if (includeBoundaries)
            {
                return inputRanges.Where(range => (range.ToDate >= fromDate && range.FromDate <= toDate)).ToList();
            }

            return inputRanges.Where(range => (range.ToDate > fromDate && range.FromDate < toDate)).ToList();
        }

        /// <summary>
        /// Lazy. A null window means unbounded. The window is copied, so the caller's range is
        /// untouched. Window [1,10) with [2,4) and [3,6) yields [1,2) and [6,10).
        /// </summary>
        public static IEnumerable<TemporalRange> GetGaps(this IEnumerable<TemporalRange> inputRanges, TemporalRange window = null)
        {
            window = new TemporalRange(window);
            var orderedRanges = inputRanges.Safe().OrderBy(tr => tr);

            foreach (var range in orderedRanges)
            {
                // If we are beyond the boundary, don't return a value
                if (window.FromDate >= window.ToDate) break;

                if (range.FromDate > window.FromDate)
                {
                    yield return new TemporalRange(window.FromDate, TimeUtils.Min(range.FromDate, window.ToDate));
                }

                // The cursor only moves forward, so a range nested in an earlier one cannot pull
                // it back.
                if (range.ToDate > window.FromDate)
                {
                    window.FromDate = range.ToDate;
                }
            }

            // Return the end value if it is less than the temporal range.
            // An empty temporalRange implies that we have filled the gap perfectly.
            if (window.FromDate < window.ToDate)
                yield return new TemporalRange(window);
        }

        // Will split a temporalRange at the specified date value to ensure that it does
        // not overlap with any [FromDate, ToDate]
        private static void SplitRanges(List<TemporalRange> temporalRanges, DateTime splitPoint)
        {
            // Splits only when the point lies strictly inside a range, and only the first match. A
            // point on a boundary changes nothing.
            var index = temporalRanges.FindIndex(range => (range.FromDate < splitPoint) && (splitPoint < range.ToDate));

            // If a temporalRange is detected, then
            // 1. update the original's end date to the splitPoint
            // 2. insert a new temporalRange with the start date as splitPoint
            if (index >= 0)
            {
                var splitRange = temporalRanges[index];
                var copyRange = new TemporalRange(splitPoint, splitRange.ToDate);
                // The original is cut in place and the rest is inserted right after it, keeping
                // order: [1,10) split at 4 becomes [1,4) and [4,10).
                splitRange.ToDate = splitPoint;
                temporalRanges.Insert(index + 1, copyRange);
            }
        }
    }
}
