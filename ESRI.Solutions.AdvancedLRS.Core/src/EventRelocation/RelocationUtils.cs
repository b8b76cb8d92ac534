/*
 * Helpers shared by the relocators for ordering measures, swapping or clearing referents, negating
 * referent offset strings, and cutting an event record's time span against an edit. Measure
 * ordering and referent swapping go together: when a line event's measures are swapped, its
 * referents are swapped as well, so each end keeps its own referent. The TimeSlice overloads all
 * funnel into the date-based one, which changes the record in place.
 */
using System;
using ESRI.Solutions.AdvancedLRS.Core.Utils;

namespace ESRI.Solutions.AdvancedLRS.Core.EventRelocation
{
  static class RelocationUtils
  {
    private static readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Swaps only when both values are finite and out of order: 5, 2 becomes 2, 5 and returns
        /// true, while NaN, 2 stays as is and returns false.
        /// </summary>
        public static bool OrderMeasures(ref double m1, ref double m2)
        {
            if (!m1.IsNaNOrInfinity() && !m2.IsNaNOrInfinity() && m1 > m2)
            {
                Utils.ExtensionMethods.Swap(ref m1, ref m2);
                return true;
            }
            return false;
        }
        public static void OrderNewFromToMeasures(ModifiedSegment segment)
        {
            OrderMeasures(ref segment.NewFromMeasure, ref segment.NewToMeasure);
        }
        public static void OrderMeasures(EventRecord record)
        {
            // Point events are left alone, since they have a single measure.
            if (!record.IsPointEvent && OrderMeasures(ref record.FromMeasure, ref record.ToMeasure))
            {
                SwapReferents(record);
                // The geometry-reversed flag is cleared unless the swap was already expected
                // through AreOriginalMeasuresSwapped; either way that flag is reset afterward so
                // it covers one ordering only.
                if (!record.AreOriginalMeasuresSwapped)
                    record.IsOriginalGeometryReversed = false;
                // reset the flag
                record.AreOriginalMeasuresSwapped = false;
            }
        }
        public static void SwapReferents(EventRecord record)
        {
            if (!record.IsPointEvent)
            {
                Utils.ExtensionMethods.Swap(ref record.FromReferentMethod, ref record.ToReferentMethod);
                Utils.ExtensionMethods.Swap(ref record.FromReferentLocation, ref record.ToReferentLocation);
                Utils.ExtensionMethods.Swap(ref record.FromReferentOffset, ref record.ToReferentOffset);
            }
        }
        public static void ResetFromReferent(this EventRecord record)
        {
            record.FromReferentMethod = null;
            record.FromReferentLocation = null;
            record.FromReferentOffset = null;
        }
        public static void ResetToReferent(this EventRecord record)
        {
            record.ToReferentMethod = null;
            record.ToReferentLocation = null;
            record.ToReferentOffset = null;
        }
        /// <summary>
        /// Examples: "12.5" gives "-12.5", " -3 " gives "3", and "0" gives "0" rather than "-0".
        /// Null or blank input is returned unchanged.
        /// </summary>
        public static string NegateReferentOffset(string offset)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(offset))
                {
                    offset = offset.Trim();
                    if (offset[0] == '-')
                        offset = offset.Substring(1);
                    else
                        offset = "-" + offset;
                    if (offset == "-0" || offset == "-0.0")
                        offset = "0";
                }
            }
            catch (Exception ex)
            {
                _logger.WarnException("Unable to reverse event referent offset value '" + offset + "'.", ex);
            }
            return offset;
        }
    /// <summary>
    /// This overload hands no slices back to the caller; only the record's own dates and shape flag
    /// change.
    /// </summary>
    public static void TimeSlice(this EventRecord record, EditLog edit)
    {
      EventRecord beforeSlice, afterSlice;
      TimeSlice(record, edit, out beforeSlice, out afterSlice);
    }
    public static void TimeSlice(EventRecord record, EditLog edit, out EventRecord beforeSlice, out EventRecord afterSlice)
    {
      TimeSlice(record, edit.FromDate, edit.ToDate, out beforeSlice, out afterSlice);
    }
    /// <summary>
    /// Example: a record spanning T1 to T4 and an edit spanning T2 to T3 leave beforeSlice at T1 to
    /// T2, the record at T2 to T3, and afterSlice at T3 to T4. Each copy is taken before the
    /// record's date is moved, and a slice stays null when that side needs no cut.
    /// </summary>
    public static void TimeSlice(EventRecord record, DateTime? editFromDate, DateTime? editToDate, out EventRecord beforeSlice, out EventRecord afterSlice)
    {
      beforeSlice = null;
      afterSlice = null;
      if (GenericUtils.CompareFromDates(record.FromDate, editFromDate) < 0)
      {
        beforeSlice = record.Copy();
        beforeSlice.ToDate = record.FromDate = editFromDate;
      }
      if (GenericUtils.CompareToDates(record.ToDate, editToDate) > 0)
      {
        afterSlice = record.Copy();
        afterSlice.FromDate = record.ToDate = editToDate;
      }
      // Set even when neither cut was made.
      record.NeedsShapeUpdate = true;
    }
    /// <summary>
    /// Ends the record at the edit date when that falls after its start. Otherwise the record
    /// collapses to zero length at its FromDate, or is left alone when it has no FromDate.
    /// </summary>
    public static void SetRetireDate(this EventRecord record, DateTime? editFromDate)
    {
      if (GenericUtils.CompareFromDates(editFromDate, record.FromDate) > 0)
        record.ToDate = editFromDate;
      else if (record.FromDate.HasValue)
        record.ToDate = record.FromDate;
    }
    public static string EventRecordToString(EventRecord record)
    {
      // A null record yields "empty" instead of throwing.
      if (record == null)
        return "empty";
      return "OID=" + record.OID + ", EventId=" + record.EventId + ", RouteId=" + record.RouteId +
        ", M[" + record.FromMeasure + ", " + record.ToMeasure + "]";
    }
  }
}
