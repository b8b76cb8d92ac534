/*
 * Relocates events when a portion of one route's measures is reassigned to another route, reusing
 * the retire logic for the source route. The constructor takes the reassignment details from the
 * edit, and without them nothing is processed. For events on the source route, Apply describes the
 * reassigned portion as an overlap onto the new route and hands it to ApplyRetireBehavior. For
 * events already on the receiving route, it either recalibrates them in the downstream reassigned
 * portion or time-slices those that fall inside the portion's new measure range.
 */
using System.Collections.Generic;

namespace ESRI.Solutions.AdvancedLRS.Core.EventRelocation
{
  /// <summary>
  /// Two positive measure segments
  /// e m   m  ||    e  m     ||      m   e
  ///    []______||________[]  ||  [] ________[]
  /// </summary> 
  class ReassignRouteRelocator : RetireRouteRelocator
  {
    #region Fields

    /// <summary>
    /// Null when the edit's activity is not a reassignment, in which case RequiresProcessing
    /// returns false.
    /// </summary>
    private ReassignRouteInfo _reassignRouteInfo = null;

    #endregion

    /// <summary>Constructor</summary>
    public ReassignRouteRelocator(EventRelocationContext context, EditLog edit, EventBehaviorType reassignBehavior,
      EventBehaviorType calibrateBehavior) :
      base(context, edit, reassignBehavior, calibrateBehavior)
    {
      _reassignRouteInfo = edit.RouteEditModel.RouteEditActivity as ReassignRouteInfo;
    }

    /// <summary>
    /// &amp;&amp; binds tighter than ||, so the two calibration flags only matter when the
    /// calibrate behavior is not measure-constant, while featurized events or a non-constant
    /// reassign behavior always require processing.
    /// </summary>
    public override bool RequiresProcessing()
    {
      if (_reassignRouteInfo == null)
        return false;
      // for featurized events check 
      // if we need to reassign event measures appropriately to shift them to a downstream route portion
      // i.e. reassigned portion or downstream calibration is needed
      return Context.IsFeaturizedEvent ||
          Behavior != EventBehaviorType.EventMeasureConstant ||
          CalibrateBehavior != EventBehaviorType.EventMeasureConstant &&
          (_reassignRouteInfo.IsPerformDownstreamCalibration || _reassignRouteInfo.IsPerformDownstreamReassignedCalibration);
    }
    public override bool AppliesTo(EventRecord record)
    {
      // Besides the routes the base accepts, events on the receiving route qualify, but only when
      // their time span overlaps the edit's span.
      return base.AppliesTo(record) ||
          record.RouteId == _reassignRouteInfo.NewRouteId && 
          GenericUtils.TimeSpansOverlap(this.Edit.FromDate, this.Edit.ToDate, record.FromDate, record.ToDate);
    }

    public override void Apply(EventRecord record, IEnumerable<NetworkRoute> routeFeatures = null)
    {
      // Cleared for each record so events produced for an earlier record are not carried into this
      // one.
      NewEvents.Clear();

      // reassigned portion (retire)
      if (record.RouteId == this.Edit.RouteId)
      {
        // The reassigned portion serves as both the overlap and its only measure translation,
        // mapping old measures on the source route to new measures on NewRouteId.
        var overlapped = new OverlappedPortion(); 
        {
          overlapped.NewRouteId = _reassignRouteInfo.NewRouteId;
          overlapped.OldFromMeasure = _reassignRouteInfo.ReassignedPortion.OldFromMeasure;
          overlapped.OldToMeasure = _reassignRouteInfo.ReassignedPortion.OldToMeasure;
          overlapped.NewFromMeasure = _reassignRouteInfo.ReassignedPortion.NewFromMeasure;
          overlapped.NewToMeasure = _reassignRouteInfo.ReassignedPortion.NewToMeasure;
          overlapped.MeasureTranslations = new List<ModifiedSegment> {_reassignRouteInfo.ReassignedPortion};
        }
        ;
        // Example: with FirstM 0, LastM 10 and tolerance 0.001, an old portion from 0.0005 to
        // 9.9995 counts as the whole route.
        bool wholeRouteReassigned = GenericUtils.IsWithinTolerance(
            _reassignRouteInfo.ReassignedPortion.OldFromMeasure, _reassignRouteInfo.FirstM, Context.MTolerance) &&
            GenericUtils.IsWithinTolerance(_reassignRouteInfo.ReassignedPortion.OldToMeasure, _reassignRouteInfo.LastM, Context.MTolerance);
        // A whole-route reassignment sets both boolean arguments to true; otherwise the first
        // follows IsPerformDownstreamCalibration and the second is false.
        ApplyRetireBehavior(record, _reassignRouteInfo.ReassignedPortion,
            wholeRouteReassigned || _reassignRouteInfo.IsPerformDownstreamCalibration,
            wholeRouteReassigned, _reassignRouteInfo.DownStreamPortion,
            new List<OverlappedPortion> {overlapped});
      }

      // handle point events for reassigned route calibration
      if (record.RouteId == _reassignRouteInfo.NewRouteId)
      {
        // point downstream calibration
        if (_reassignRouteInfo.IsPerformDownstreamReassignedCalibration &&
            _reassignRouteInfo.DownStreamReassignedPortion != null)
        {
          // handle point case
          if (record.IsPointEvent)
          {
            // The range runs from negative infinity to the downstream portion's old end measure,
            // so every point up to that end is considered, and the return skips the time slicing
            // below.
            HandlePointEventInCalibratedPortion(record, _reassignRouteInfo.NewRouteId, 
                _reassignRouteInfo.DownStreamReassignedPortion,
                double.NegativeInfinity, _reassignRouteInfo.DownStreamReassignedPortion.OldToMeasure, 
                        false, true, false, false);
            return;
          }
          else // handle line case
          {
            // Lines get both the reassigned and the downstream portion, and returning here
            // likewise skips the time slicing below.
            HandleLineEventInDownstreamCalibratedPortion(record, _reassignRouteInfo.NewRouteId,
                _reassignRouteInfo.ReassignedPortion, _reassignRouteInfo.DownStreamReassignedPortion, 
                double.NegativeInfinity, _reassignRouteInfo.DownStreamReassignedPortion.OldToMeasure);
            return;
          }
        }

        // handle reassigned portion measure binding (if needed)
        if (record.IsPointEvent)
        {
          //skip non-slicing history points
          if (EventRelocator.IsPointEventInMeasureRange(record, _reassignRouteInfo.NewRouteId,
              _reassignRouteInfo.ReassignedPortion.NewFromMeasure, _reassignRouteInfo.ReassignedPortion.NewToMeasure,
              double.NegativeInfinity, double.PositiveInfinity, false, false, false, false,
              this.Edit.RouteEditModel.RouteEditActivity.OperationTime, Context.MTolerance))
            RelocationUtils.TimeSlice(record, this.Edit);
        }
        else 
        {
          // Lines, like points above, are time-sliced only when they fall within the portion's new
          // measures as of the operation time, so the record is cut to the edit's period.
          if (EventRelocator.IsLineEventInMeasureRange(record, _reassignRouteInfo.NewRouteId,
              _reassignRouteInfo.ReassignedPortion.NewFromMeasure, _reassignRouteInfo.ReassignedPortion.NewToMeasure,
              false, false, double.NegativeInfinity, double.PositiveInfinity, 
              this.Edit.RouteEditModel.RouteEditActivity.OperationTime, Context.MTolerance))
            RelocationUtils.TimeSlice(record, this.Edit);
        }
      }
    }
  }
}
