/*
 * Records one route realignment as a realigned portion plus optional upstream and downstream
 * portions, each with old and new measures, and applies the configured event behaviors to the
 * events on that route. ApplyBehavior is the entry point: it stores the LRS, network and feature
 * class in fields, works out the realign and calibrate behavior types, loads the route shape for
 * featurized events, and sends point or line events to handlers chosen by reference offset type.
 * For Negative and Station offsets, events in the realigned range are kept, retired or split, and
 * events in the calibrated ranges are kept, remeasured or retired. Other offset types regenerate
 * shape once per portion instead. The handlers log and swallow exceptions, so one failing portion
 * does not stop the others.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Properties;
using ESRI.Solutions.AdvancedLRS.Core.Utils;

namespace ESRI.Solutions.AdvancedLRS.Core
{
  /// <summary>
  /// Describes one realign activity; the XmlElement and XmlAttribute members are written and read
  /// through XmlSerializer, while the private fields below are not serialized.
  /// </summary>
  public class RealignRouteInfo : RouteEditActivityInfo
  {
    /// <summary>
    /// Set by ApplyBehavior before any handler runs and used there to query the route shape, so
    /// handlers called outside ApplyBehavior see whatever the last call stored.
    /// </summary>
    private Lrs _lrs;
    private Network _network;
    private IFeatureClass _networkFeatureClass;

    /// <summary>
    /// Old and new measure range of the realigned stretch; its old measures select the events to
    /// handle, and its new measures become the inner bounds of split line event pieces.
    /// </summary>
    [XmlElement]
    public ModifiedSegment RealignedPortion { get; set; }

    public List<OverlappingRoutes> TargetOverlappedRoutes { get; set; }

    /// <summary>
    /// Calibrated stretch after the realigned portion; when null it contributes no events and its
    /// remapping factor stays 1.
    /// </summary>
    [XmlElement]
    public ModifiedSegment DownStreamPortion { get; set; }

    /// <summary>
    /// Calibrated stretch before the realigned portion; when null it contributes no events and its
    /// remapping factor stays 1.
    /// </summary>
    [XmlElement]
    public ModifiedSegment UpStreamPortion { get; set; }

    [XmlAttribute]
    public bool IsFirstPointTouches { get; set; }

    [XmlAttribute]
    public bool IsLastPointTouches { get; set; }

    public List<List<double>> NewGappedGroupsMeasures { get; set; }

    public List<List<double>> PreviousGappedGroupsMeasures { get; set; }

    [XmlAttribute]
    public GapCalibrationType GapCalibrationType { get; set; }

    [XmlAttribute]
    public double GapCalibrationOffset { get; set; }

    #region Logger

    /// <summary>
    /// Receives the exceptions that the handlers catch and swallow.
    /// </summary>
    private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

    #endregion Logger

    /// <summary>
    /// Fills the activity resource format with a newline and the three portions, using the Null
    /// resource text for any portion that is missing.
    /// </summary>
    public override string ToString()
    {
      return string.Format(Resources.RealignRouteInfo_Activity, Environment.NewLine,
                           RealignedPortion == null ? Resources.Null : RealignedPortion.ToString(),
                           DownStreamPortion == null ? Resources.Null : DownStreamPortion.ToString(),
                           UpStreamPortion == null ? Resources.Null : UpStreamPortion.ToString());
    }

    /// <summary>
    /// Returns true when the event is featurized or either behavior is something other than
    /// EventMeasureConstant; DoNotApplyEventBehaviors forces both to constant, so then only
    /// featurized events count. It uses the same test as the early return in ApplyBehavior.
    /// </summary>
    public override bool ShouldEventsBeModifed(IEnumerable<EventBehavior> eventBehaviors, EventTable lrsEvent)
    {
      var realignBehaviorType = FindEventBehaviorType(lrsEvent, eventBehaviors, ActivityTypes.RealignRoute);
      var calibrateBehaviorType = FindEventBehaviorType(lrsEvent, eventBehaviors, ActivityTypes.CalibrateRoute);

      if (DoNotApplyEventBehaviors)
      {
        calibrateBehaviorType = EventBehaviorType.EventMeasureConstant;
        realignBehaviorType = EventBehaviorType.EventMeasureConstant;
      }

      if (lrsEvent.IsFeaturized || realignBehaviorType != EventBehaviorType.EventMeasureConstant || calibrateBehaviorType != EventBehaviorType.EventMeasureConstant)
        return true;

      return false;
    }

    public override void ApplyBehavior(IEnumerable<EventBehavior> eventBehaviors, EventTable lrsEvent, ITable eventTable, Lrs lrs, Network network, IFeatureClass networkFeatureClass, IProgressDialogObjects progressDialogObjects)
    {
      this._lrs = lrs;
      this._network = network;
      this._networkFeatureClass = networkFeatureClass;
      // This tolerance decides when a portion boundary counts as the route's first or last measure
      // and is passed to the event queries.
      var mTolerance = networkFeatureClass.GetMTolerance();

      var realignBehaviorType = FindEventBehaviorType(lrsEvent, eventBehaviors, ActivityTypes.RealignRoute);
      var calibrateBehaviorType = FindEventBehaviorType(lrsEvent, eventBehaviors, ActivityTypes.CalibrateRoute);

      if (DoNotApplyEventBehaviors)
      {
        calibrateBehaviorType = EventBehaviorType.EventMeasureConstant;
        realignBehaviorType = EventBehaviorType.EventMeasureConstant;
      }

      // Nothing changes when both behaviors keep measures and there is no shape to rebuild.
      if (realignBehaviorType == EventBehaviorType.EventMeasureConstant && calibrateBehaviorType == EventBehaviorType.EventMeasureConstant && !lrsEvent.IsFeaturized)
        return;

      // Whenever realigned events change measure, the calibrated portions are remeasured as well,
      // whatever the calibrate behavior says.
      if (realignBehaviorType == EventBehaviorType.EventMeasureChanges)
        calibrateBehaviorType = EventBehaviorType.EventMeasureChanges;

      // Stays null for non-featurized events; the handlers only locate geometry when the event is
      // featurized.
      IPolyline routePolyline = null;
      if (lrsEvent.IsFeaturized)
        routePolyline = RouteGeometry.QueryRouteShape(_lrs, _network, RouteId, OperationTime, _networkFeatureClass); 

      if (lrsEvent.IsPointEvent)
      {
        var pointEventRepository = new PointEventRepository(eventTable, lrsEvent, OperationTime, false);
        // Negative and Station offsets go through the behavior handlers; every other offset type
        // rebuilds shape through PointEventsRegenerateShape_ReferenceOffset for each portion.
        if (lrsEvent.ReferenceOffsetType == EventReferenceOffsetType.Negative || lrsEvent.ReferenceOffsetType == EventReferenceOffsetType.Station)
        {
          HandlePointEventsInRealignedPortion(realignBehaviorType, lrsEvent, pointEventRepository, routePolyline, progressDialogObjects, mTolerance);
          HandlePointEventsInCalibratedPortion(calibrateBehaviorType, lrsEvent, pointEventRepository, UpStreamPortion, routePolyline, progressDialogObjects, mTolerance);
          HandlePointEventsInCalibratedPortion(calibrateBehaviorType, lrsEvent, pointEventRepository, DownStreamPortion, routePolyline, progressDialogObjects, mTolerance);
        }
        else
        {
          // The cast yields null when the event table is not a feature class.
          PointEventsRegenerateShape_ReferenceOffset(RouteId, lrsEvent, pointEventRepository, RealignedPortion, OperationTime, eventTable as IFeatureClass, routePolyline, _lrs, _network, true, mTolerance);
          PointEventsRegenerateShape_ReferenceOffset(RouteId, lrsEvent, pointEventRepository, UpStreamPortion, OperationTime, eventTable as IFeatureClass, routePolyline, _lrs, _network, true, mTolerance);
          PointEventsRegenerateShape_ReferenceOffset(RouteId, lrsEvent, pointEventRepository, DownStreamPortion, OperationTime, eventTable as IFeatureClass, routePolyline, _lrs, _network, true, mTolerance);
        }
      }
      else
      {
        var lineEventRepository = new LineEventRepository(eventTable, lrsEvent, OperationTime, false);
        if (lrsEvent.ReferenceOffsetType == EventReferenceOffsetType.Negative || lrsEvent.ReferenceOffsetType == EventReferenceOffsetType.Station)
        {
          HandleLineEventsInRealignedPortion(realignBehaviorType, lrsEvent, lineEventRepository, routePolyline, progressDialogObjects, mTolerance);
          // Both calibrated portions are handled in one call, which merges their events so each
          // line event is processed once.
          HandleLineEventsInCalibratedPortions(calibrateBehaviorType, lrsEvent, lineEventRepository, routePolyline, progressDialogObjects,
                                               mTolerance);
        }
        else
        {
          LineEventsRegenerateShape_ReferenceOffset(RouteId, lrsEvent, lineEventRepository, RealignedPortion, OperationTime, eventTable as IFeatureClass, routePolyline, _lrs, _network, true, mTolerance);
          LineEventsRegenerateShape_ReferenceOffset(RouteId, lrsEvent, lineEventRepository, UpStreamPortion, OperationTime, eventTable as IFeatureClass, routePolyline, _lrs, _network, true, mTolerance);
          LineEventsRegenerateShape_ReferenceOffset(RouteId, lrsEvent, lineEventRepository, DownStreamPortion, OperationTime, eventTable as IFeatureClass, routePolyline, _lrs, _network, true, mTolerance);
        }
      }
    }

    /// <summary>
    /// Selects point events between the realigned portion's old measures, so RealignedPortion must
    /// be non-null when this is called.
    /// </summary>
    internal void HandlePointEventsInRealignedPortion(EventBehaviorType behaviorType, EventTable lrsEvent, PointEventRepository pointEventRepository, IPolyline routePolyline, IProgressDialogObjects progressDialogObjects, double mTolerance)
    {
      if (behaviorType == EventBehaviorType.EventMeasureConstant && !lrsEvent.IsFeaturized)
        return;

      if (lrsEvent.ReferenceOffsetType != EventReferenceOffsetType.Negative && lrsEvent.ReferenceOffsetType != EventReferenceOffsetType.Station)
        return;

      var pointEvents = GetPointEvents(RouteId, lrsEvent, pointEventRepository, RealignedPortion.OldFromMeasure, RealignedPortion.OldToMeasure, mTolerance);
      HandlePointEventsInRealignedPortionWithNoOverlaps(behaviorType, lrsEvent, pointEventRepository, pointEvents, routePolyline, progressDialogObjects);
    }

    /// <summary>
    /// EventMeasureConstant keeps the point through PointEventMeasureConstant; EventMeasureChanges,
    /// EventRetires and EventIsReassigned all retire it.
    /// </summary>
    internal void HandlePointEventsInRealignedPortionWithNoOverlaps(EventBehaviorType behaviorType, EventTable lrsEvent, PointEventRepository pointEventRepository, List<PointEvent> pointEvents, IPolyline routePolyline, IProgressDialogObjects progressDialogObjects)
    {
      // A null or empty list ends the call without touching the repository.
      if ((behaviorType == EventBehaviorType.EventMeasureConstant && !lrsEvent.IsFeaturized) || pointEvents == null || pointEvents.Count == 0)
        return;

      if (lrsEvent.ReferenceOffsetType != EventReferenceOffsetType.Negative && lrsEvent.ReferenceOffsetType != EventReferenceOffsetType.Station)
        return;

      try
      {
        switch (behaviorType)
        {
          case EventBehaviorType.EventMeasureConstant:
            PointEventMeasureConstant(pointEvents, lrsEvent.EventId, pointEventRepository, routePolyline, progressDialogObjects);
            break;

          case EventBehaviorType.EventMeasureChanges:
          case EventBehaviorType.EventRetires:
          case EventBehaviorType.EventIsReassigned:
            PointEventRetire(pointEvents, lrsEvent.EventId, pointEventRepository, progressDialogObjects);
            break;
        }
      }
      catch (Exception ex)
      {
        // The exception is logged, not rethrown, so ApplyBehavior goes on to the calibrated
        // portions.
        Logger.ErrorException(ex.Message, ex);
      }
    }

    /// <summary>
    /// Handles point events in one calibrated portion; a null portion is skipped, which lets
    /// ApplyBehavior pass a missing upstream or downstream portion directly.
    /// </summary>
    internal void HandlePointEventsInCalibratedPortion(EventBehaviorType calibrateBehaviorType, EventTable lrsEvent, PointEventRepository pointEventRepository,
        ModifiedSegment segmentInfo, IPolyline routePolyline, IProgressDialogObjects progressDialogObjects, double mTolerance)
    {
      if (calibrateBehaviorType == EventBehaviorType.EventMeasureConstant && !lrsEvent.IsFeaturized)
        return;

      if (lrsEvent.ReferenceOffsetType != EventReferenceOffsetType.Negative && lrsEvent.ReferenceOffsetType != EventReferenceOffsetType.Station)
        return;

      if (segmentInfo == null)
        return;

      var fromMeasure = segmentInfo.OldFromMeasure;
      var toMeasure = segmentInfo.OldToMeasure;

      // A lower bound within tolerance of the route's FirstM is opened to negative infinity so
      // events before the route start are included; with FirstM 0, fromMeasure 0.0005 and
      // tolerance 0.001 the bound becomes negative infinity.
      if (!fromMeasure.IsNaNOrInfinity() && !FirstM.IsNaNOrInfinity() && Math.Abs(fromMeasure - FirstM) <= mTolerance)
        fromMeasure = double.NegativeInfinity;

      // Likewise an upper bound within tolerance of LastM is opened to positive infinity so events
      // past the route end are included.
      if (!toMeasure.IsNaNOrInfinity() && !LastM.IsNaNOrInfinity() && Math.Abs(toMeasure - LastM) <= mTolerance)
        toMeasure = double.PositiveInfinity;

      var pointEvents = GetPointEvents(RouteId, lrsEvent, pointEventRepository, fromMeasure, toMeasure, mTolerance);

      if (pointEvents == null || pointEvents.Count == 0)
        return;

      try
      {
        switch (calibrateBehaviorType)
        {
          case EventBehaviorType.EventMeasureConstant:
            PointEventMeasureConstant(pointEvents, lrsEvent.EventId, pointEventRepository, routePolyline, progressDialogObjects);
            break;

          // Both behaviors remeasure the points using this portion's old and new measures.
          case EventBehaviorType.EventMeasureChanges:
          case EventBehaviorType.EventIsReassigned:
            PointEventChangeMeasure(pointEvents, lrsEvent.EventId, pointEventRepository,
                segmentInfo, routePolyline, progressDialogObjects);
            break;

          case EventBehaviorType.EventRetires:
            PointEventRetire(pointEvents, lrsEvent.EventId, pointEventRepository, progressDialogObjects);
            break;
        }
      }
      catch (Exception ex)
      {
        Logger.ErrorException(ex.Message, ex);
      }
    }

    /// <summary>
    /// Handles line events that overlap the realigned portion's old range; a measure change or
    /// reassignment splits them through LineEventChangeMeasureAlign.
    /// </summary>
    internal void HandleLineEventsInRealignedPortion(EventBehaviorType behaviorType, EventTable lrsEvent, LineEventRepository lineEventRepository, IPolyline routePolyline, IProgressDialogObjects progressDialogObjects, double mTolerance)
    {
      if (behaviorType == EventBehaviorType.EventMeasureConstant && !lrsEvent.IsFeaturized)
        return;

      if (lrsEvent.ReferenceOffsetType != EventReferenceOffsetType.Negative && lrsEvent.ReferenceOffsetType != EventReferenceOffsetType.Station)
        return;

      var lineEvents = GetLineEvents(RouteId, lrsEvent, lineEventRepository, RealignedPortion.OldFromMeasure, RealignedPortion.OldToMeasure, mTolerance);
      if (lineEvents == null || lineEvents.Count == 0)
        return;

      try
      {
        switch (behaviorType)
        {
          case EventBehaviorType.EventMeasureConstant:
            LineEventMeasureConstant(lineEvents, lrsEvent, lineEventRepository, routePolyline, progressDialogObjects);
            break;

          case EventBehaviorType.EventMeasureChanges:
          case EventBehaviorType.EventIsReassigned:
            LineEventChangeMeasureAlign(lineEvents, lrsEvent, lineEventRepository, routePolyline, progressDialogObjects);
            break;

          case EventBehaviorType.EventRetires:
            LineEventRetire(lineEvents, lrsEvent, lineEventRepository, progressDialogObjects);
            break;
        }
      }
      catch (Exception ex)
      {
        Logger.ErrorException(ex.Message, ex);
      }
    }

    /// <summary>
    /// Gathers line events from the downstream portion first, then the upstream portion, and
    /// applies the calibrate behavior to the merged list once.
    /// </summary>
    internal void HandleLineEventsInCalibratedPortions(EventBehaviorType calibrateBehaviorType, EventTable lrsEvent, LineEventRepository lineEventRepository, IPolyline routePolyline, IProgressDialogObjects progressDialogObjects, double mTolerance)
    {
      if (calibrateBehaviorType == EventBehaviorType.EventMeasureConstant && !lrsEvent.IsFeaturized)
        return;

      if (lrsEvent.ReferenceOffsetType != EventReferenceOffsetType.Negative && lrsEvent.ReferenceOffsetType != EventReferenceOffsetType.Station)
        return;

      List<LineEvent> lineEvents1 = null;
      if (DownStreamPortion != null)
      {
        var fromMeasure = DownStreamPortion.OldFromMeasure;
        var toMeasure = DownStreamPortion.OldToMeasure;

        lineEvents1 = GetLineEvents(RouteId, lrsEvent, lineEventRepository, fromMeasure, toMeasure, mTolerance);
      }

      List<LineEvent> lineEvents2 = null;
      if (UpStreamPortion != null)
      {
        var fromMeasure = UpStreamPortion.OldFromMeasure;
        var toMeasure = UpStreamPortion.OldToMeasure;

        lineEvents2 = GetLineEvents(RouteId, lrsEvent, lineEventRepository, fromMeasure, toMeasure, mTolerance);
      }

      var lineEvents = new List<LineEvent>();
      if (lineEvents1 != null)
        lineEvents.AddRange(lineEvents1);

      if (lineEvents2 != null)
      {
        foreach (var x in lineEvents2)
        {
          // An event that spans the realigned stretch is returned by both queries; keeping the
          // first copy by ObjectId stops it being remeasured twice.
          if (!lineEvents.Exists(ev => ev.ObjectId == x.ObjectId))
            lineEvents.Add(x);
        }
      }

      if (lineEvents.Count == 0)
        return;

      try
      {
        switch (calibrateBehaviorType)
        {
          case EventBehaviorType.EventMeasureConstant:
            LineEventMeasureConstant(lineEvents, lrsEvent, lineEventRepository, routePolyline, progressDialogObjects);
            break;

          case EventBehaviorType.EventMeasureChanges:
          case EventBehaviorType.EventIsReassigned:
            // Upstream comes before downstream in this list, and only portions that exist are
            // passed on.
            var modifiedSegments = new List<ModifiedSegment>();
            if (UpStreamPortion != null)
              modifiedSegments.Add(UpStreamPortion);

            if (DownStreamPortion != null)
              modifiedSegments.Add(DownStreamPortion);

            LineEventChangeMeasures(lineEvents, lrsEvent, lineEventRepository, modifiedSegments, routePolyline, progressDialogObjects, mTolerance);
            break;

          case EventBehaviorType.EventRetires:
            LineEventRetire(lineEvents, lrsEvent, lineEventRepository, progressDialogObjects);
            break;
        }
      }
      catch (Exception ex)
      {
        Logger.ErrorException(ex.Message, ex);
      }
    }

    #region "Line Events"

    /// <summary>
    /// Retires each event in the realigned range at OperationTime and, for parts that extend beyond
    /// that range, creates replacement pieces remeasured through the upstream or downstream
    /// portion. An event entirely inside the range is retired with no replacement.
    /// </summary>
    private void LineEventChangeMeasureAlign(List<LineEvent> lineEvents, EventTable lrsEvent,
        LineEventRepository lineEventRepository, IPolyline routePolyline,
        IProgressDialogObjects progressDialogObjects)
    {
      // Without a valid realigned portion or a repository there are no bounds to split at, so
      // nothing is changed.
      if (RealignedPortion == null || !RealignedPortion.IsValid() || lineEventRepository == null)
        return;

      if (lrsEvent.ReferenceOffsetType != EventReferenceOffsetType.Negative && lrsEvent.ReferenceOffsetType != EventReferenceOffsetType.Station)
        return;

      var doesUpStreamPortionExist = (UpStreamPortion != null && UpStreamPortion.IsValid());
      var doesDownStreamPortionExist = (DownStreamPortion != null && DownStreamPortion.IsValid());

      // A factor of 1 leaves measures as they are when a portion is missing or invalid.
      double upStreamPortionFactor = 1;
      if (doesUpStreamPortionExist)
        upStreamPortionFactor = UpStreamPortion.GetFactor();

      double downStreamPortionFactor = 1;
      if (doesDownStreamPortionExist)
        downStreamPortionFactor = DownStreamPortion.GetFactor();

      progressDialogObjects.Reset(0, lineEvents.Count, 0);
      foreach (var lineEvent in lineEvents)
      {
        progressDialogObjects.Step();

        // Skips events already recorded in ProcessedEvents for this event id; this method adds the
        // base events and their replacement pieces to that list.
        if (IsInProcessedEvents(lrsEvent.EventId, lineEvent.ObjectId))
          continue;

        // With old realigned range 10 to 20: event 5 to 25 sets both flags and gets two pieces, 5
        // to 15 only the start flag, 15 to 25 only the end flag, and 12 to 18 neither.
        var isStartingBeforeStdRouting = lineEvent.FromMeasure.Value < RealignedPortion.OldFromMeasure;
        var isEndingAfterStdRouting = lineEvent.ToMeasure.Value > RealignedPortion.OldToMeasure;

        // Setting ToDate retires the base event; the replacement pieces start at the same
        // OperationTime through FromDate.
        lineEvent.ToDate = OperationTime;
        if (isStartingBeforeStdRouting || isEndingAfterStdRouting)
        {
          LineEvent replacementLineEvent1;
          LineEvent replacementLineEvent2;
          if (isStartingBeforeStdRouting && isEndingAfterStdRouting)
          {
            // The first copy becomes the piece before the realigned range and the second the piece
            // after it.
            lineEventRepository.Add2CopiesAndUpdateBase(lineEvent, out replacementLineEvent1, out replacementLineEvent2, true);
          }
          else if (isStartingBeforeStdRouting)
          {
            replacementLineEvent1 = lineEventRepository.AddCopyAndUpdateBase(lineEvent, true);
            replacementLineEvent2 = null;
          }
          else
          {
            replacementLineEvent1 = null;
            replacementLineEvent2 = lineEventRepository.AddCopyAndUpdateBase(lineEvent, true);
          }

          if (isStartingBeforeStdRouting && replacementLineEvent1 != null)
          {
            var newFromMeasure = lineEvent.FromMeasure.Value;
            if (doesUpStreamPortionExist)
            {
              // The start is remapped as (m - old from) * factor + new from when it lies after the
              // upstream portion's old start or at or before FirstM; with upstream old from 0, new
              // from 0, factor 1.2 and m 5, the new start is 6.
              if (newFromMeasure > UpStreamPortion.OldFromMeasure || newFromMeasure <= FirstM)
              {
                newFromMeasure = (newFromMeasure - UpStreamPortion.OldFromMeasure) * upStreamPortionFactor + UpStreamPortion.NewFromMeasure;
              }
            }

            replacementLineEvent1.FromMeasure = newFromMeasure;
            // The piece ends where the realigned portion now begins, so it meets the new
            // alignment.
            replacementLineEvent1.ToMeasure = RealignedPortion.NewFromMeasure;
            replacementLineEvent1.RouteId = lineEvent.RouteId;
            replacementLineEvent1.FromDate = OperationTime;

            if (lrsEvent.IsFeaturized)
            {
              IGeometry geometry;
              LocatingError locatingError;
              // The piece's geometry is located on the route shape by its new measures, and the
              // locating result is stored as text.
              EventGeometry.LocateLineEvent(routePolyline, replacementLineEvent1.FromMeasure, replacementLineEvent1.ToMeasure, out geometry, out locatingError);
              replacementLineEvent1.Shape = geometry as IPolyline;
              replacementLineEvent1.LocError = locatingError.ToString();
            }

            lineEventRepository.Update(replacementLineEvent1);

            // Recording the piece stops it from being handled again when it appears in a later
            // pass.
            if (ProcessedEvents != null)
              ProcessedEvents.Add(new HandledEventHelper(lrsEvent.EventId, replacementLineEvent1.ObjectId));
          }
          if (isEndingAfterStdRouting && replacementLineEvent2 != null)
          {
            var newToMeasure = lineEvent.ToMeasure.Value;
            if (doesDownStreamPortionExist)
            {
              // The end is remapped from the downstream portion's old start; with old from 20, new
              // from 22, factor 1 and m 25, the new end is 27.
              if (newToMeasure < DownStreamPortion.OldToMeasure || newToMeasure >= LastM)
                newToMeasure = (newToMeasure - DownStreamPortion.OldFromMeasure) * downStreamPortionFactor + DownStreamPortion.NewFromMeasure;
            }

            // The piece begins where the realigned portion now ends.
            replacementLineEvent2.FromMeasure = RealignedPortion.NewToMeasure;
            replacementLineEvent2.ToMeasure = newToMeasure;
            replacementLineEvent2.RouteId = lineEvent.RouteId;
            replacementLineEvent2.FromDate = OperationTime;

            if (lrsEvent.IsFeaturized)
            {
              IGeometry geometry;
              LocatingError locatingError;
              EventGeometry.LocateLineEvent(routePolyline, replacementLineEvent2.FromMeasure, replacementLineEvent2.ToMeasure, out geometry, out locatingError);
              replacementLineEvent2.Shape = geometry as IPolyline;
              replacementLineEvent2.LocError = locatingError.ToString();
            }

            lineEventRepository.Update(replacementLineEvent2);

            if (ProcessedEvents != null)
              ProcessedEvents.Add(new HandledEventHelper(lrsEvent.EventId, replacementLineEvent2.ObjectId));
          }
        }
        else
        {
          // An event wholly inside the realigned range is saved with only its ToDate changed,
          // which retires it without a replacement.
          lineEventRepository.Update(lineEvent);
        }

        // The base event is recorded for every event handled, whether it was split or only
        // retired.
        if (ProcessedEvents != null)
          ProcessedEvents.Add(new HandledEventHelper(lrsEvent.EventId, lineEvent.ObjectId));
      }
    }

    #endregion "Line Events"
  }
}
