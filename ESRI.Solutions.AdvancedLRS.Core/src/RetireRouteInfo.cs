/*
 * Applies a retire-route edit to the events of one route. It decides whether an event table is
 * touched, picks the retire and calibrate behaviors, and rewrites measure- or station-referenced
 * events through an events pipe; offset-referenced events only get their shapes regenerated.
 * ApplyBehavior stores the LRS, network and network feature class in fields that GenerateShapes
 * later reads. For measure events, the pipe is filled with the events in the interval spanned by
 * the overlapped, retired and downstream portions. It then runs snapping, retired-portion
 * handling, downstream handling and shape generation, before the repository updates the retired
 * events and adds the new ones.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods.ArgumentValidation;
using ESRI.ArcGIS.Geodatabase;
using NLog;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.esriSystem;
using ISpatialReference = ESRI.ArcGIS.Geometry.ISpatialReference;

namespace ESRI.Solutions.AdvancedLRS.Core
{
  /// <summary>
  /// Holds the retired, downstream and overlapped portions as XML-serializable state, together with
  /// the behavior logic that uses them.
  /// </summary>
  public class RetireRouteInfo : RouteEditActivityInfo
  {

    #region Fields

    /// <summary>
    /// Set by ApplyBehavior and read later by GenerateShapes to query the shapes of other routes;
    /// null until ApplyBehavior has run.
    /// </summary>
    private Lrs _lrs;
    private Network _network;
    private IFeatureClass _networkFeatureClass;

    /// <summary>
    /// Portions of the retired route that lie on other routes. Null entries are skipped when
    /// computing the interval and the shapes. Their old measures widen the affected interval, their
    /// NewRouteId values name extra routes whose shapes are fetched, and the whole list is handed
    /// to SnapToRoute.
    /// </summary>
    public List<OverlappedPortion> OverlappedPortions = new List<OverlappedPortion>();

    #endregion

    #region Properties

    /// <summary>
    /// GetAffectedEventsInterval accepts null here. The retired-portion handlers and the snapping
    /// step read its measures directly, so it must be set when they run.
    /// </summary>
    [XmlElement]
    public ModifiedSegment RetiredPortion { get; set; }

    /// <summary>
    /// Used by behavior handling only when IsPerformDownstreamCalibration is set, and a null value
    /// makes that handling return at once. It still widens the affected interval whenever it is
    /// present.
    /// </summary>
    [XmlElement]
    public ModifiedSegment DownStreamPortion { get; set; }

    /// <summary>
    /// When true, retired-portion handling uses the range from negative to positive infinity
    /// instead of RetiredPortion's measures, so the whole pipe falls inside it.
    /// </summary>
    [XmlAttribute]
    public bool IsUseWholeRoute { get; set; }

    #endregion

    #region Methods (public)

    /// <summary>
    /// Puts the retired portion on a new line and then the downstream portion into the resource
    /// format, using the Null resource for either one that is missing.
    /// </summary>
    public override string ToString()
    {
      return string.Format(Properties.Resources.RetireRouteInfo_Activity,
                           Environment.NewLine + (RetiredPortion == null ? Properties.Resources.Null : RetiredPortion.ToString()),
                           DownStreamPortion == null ? Properties.Resources.Null : DownStreamPortion.ToString());
    }

    /// <summary>
    /// True when the table is featurized, when the retire behavior is not constant, or when
    /// downstream calibration runs with a non-constant calibrate behavior. With
    /// DoNotApplyEventBehaviors both behaviors count as constant, so only featurized tables
    /// qualify. Example: non-featurized, retire constant, calibrate changes measure, no downstream
    /// calibration gives false.
    /// </summary>
    public override bool ShouldEventsBeModifed(IEnumerable<EventBehavior> eventBehaviors, EventTable lrsEvent)
    {
      var retireBehaviorType = FindEventBehaviorType(lrsEvent, eventBehaviors, ActivityTypes.RetireRoute);
      var calibrateBehaviorType = FindEventBehaviorType(lrsEvent, eventBehaviors, ActivityTypes.CalibrateRoute);
      if (DoNotApplyEventBehaviors)
      {
        calibrateBehaviorType = EventBehaviorType.EventMeasureConstant;
        retireBehaviorType = EventBehaviorType.EventMeasureConstant;
      }
      
      return lrsEvent.IsFeaturized ||
        (retireBehaviorType != EventBehaviorType.EventMeasureConstant ||
         ((calibrateBehaviorType != EventBehaviorType.EventMeasureConstant) && IsPerformDownstreamCalibration));
    }

    /// <summary>
    /// Runs the same test as ShouldEventsBeModifed to exit early. It then sends point and line
    /// events either to the pipe path (measure or station references) or to offset-based shape
    /// regeneration for the retired portion and, when calibrated, the downstream portion.
    /// </summary>
    public override void ApplyBehavior(IEnumerable<EventBehavior> eventBehaviors, EventTable lrsEvent, ITable eventTable,
                                       Lrs lrs, Network network, IFeatureClass networkFeatureClass, IProgressDialogObjects progressDialogObjects)
    {
      _lrs = lrs;
      _network = network;
      _networkFeatureClass = networkFeatureClass;
      // Measure tolerance of the network feature class, passed to the pipes, the event queries and
      // the offset regeneration.
      var mTolerance = networkFeatureClass.GetMTolerance();

      var retireBehaviorType = FindEventBehaviorType(lrsEvent, eventBehaviors, ActivityTypes.RetireRoute);
      var calibrateBehaviorType = FindEventBehaviorType(lrsEvent, eventBehaviors, ActivityTypes.CalibrateRoute);

      if (DoNotApplyEventBehaviors)
      {
        calibrateBehaviorType = EventBehaviorType.EventMeasureConstant;
        retireBehaviorType = EventBehaviorType.EventMeasureConstant;
      }

      // Negation of the ShouldEventsBeModifed condition: nothing to do when measures stay constant
      // and no shapes need rebuilding.
      if (retireBehaviorType == EventBehaviorType.EventMeasureConstant && !lrsEvent.IsFeaturized &&
          (calibrateBehaviorType == EventBehaviorType.EventMeasureConstant || !IsPerformDownstreamCalibration))
        return;

      //Calibration behavior has to be the same as retire behavior if retire behavior is changes measure
      if (retireBehaviorType == EventBehaviorType.EventMeasureChanges) //if retire is change measure, then calibrate has to be too
        calibrateBehaviorType = EventBehaviorType.EventMeasureChanges;

      //Get updated route shape geometry if table is featurized
      IPolyline routeGeometry = null;
      if (lrsEvent.IsFeaturized)
      {
        // Queried once at OperationTime for the current route and reused for every shape
        // regenerated below; stays null for non-featurized tables.
        routeGeometry = RouteGeometry.QueryRouteShape(_lrs, _network, RouteId, OperationTime, _networkFeatureClass);
      }

      if (lrsEvent.IsPointEvent)
      {
        var pointEventRepository = new PointEventRepository(eventTable, lrsEvent, OperationTime, true);
        //Retreive points and regenerate geometry if event table is featurized
        if (lrsEvent.ReferenceOffsetType == EventReferenceOffsetType.Measure ||
            lrsEvent.ReferenceOffsetType == EventReferenceOffsetType.Station)
        {
          //Create event pipe with current route's retiring portion information
          var eventPipe = new PointEventsPipe(OperationTime, RouteId, mTolerance, FirstM, LastM, false);
          // Filled by GetAffectedEventsInterval with the union of all portion measures; only
          // events in this span are loaded.
          double minM, maxM;

          //Retrieve the point events that may be impacted by the event
          if (!GetAffectedEventsInterval(out minM, out maxM))
            return; // Check to see if both Mvalues are the same and then Cancel processing values
          eventPipe.OriginalEvents = GetPointEvents(RouteId, lrsEvent, pointEventRepository, minM, maxM, mTolerance);
          ApplyRetirePointBehavior(eventPipe, retireBehaviorType, calibrateBehaviorType, lrsEvent.IsFeaturized, mTolerance);
          
          // Shapes are built after all behavior stages so the geometry reflects each event's final
          // measures and route.
          GenerateShapes(eventPipe, lrsEvent.IsFeaturized, routeGeometry);
          pointEventRepository.Update(eventPipe.RetiredEvents);
          pointEventRepository.Add(eventPipe.NewEvents);
        }
        else //Regenerate geometry since this is event offset type
        {          
          //Regenerate shapes for retired point events
          PointEventsRegenerateShape_ReferenceOffset(RouteId, lrsEvent, pointEventRepository, RetiredPortion, OperationTime,
                                                     eventTable as IFeatureClass, routeGeometry, _lrs, _network, true, mTolerance);
          if (IsPerformDownstreamCalibration)//If the downstream route was re-calibrated
            PointEventsRegenerateShape_ReferenceOffset(RouteId, lrsEvent, pointEventRepository, DownStreamPortion, OperationTime,
                                                       eventTable as IFeatureClass, routeGeometry, _lrs, _network, true, mTolerance);  
        }
      }
      else //Line event
      {
        var lineEventRepository = new LineEventRepository(eventTable, lrsEvent, OperationTime, true);
        //Retreive points and regenerate geometry if event table is featurized       
        if (lrsEvent.ReferenceOffsetType == EventReferenceOffsetType.Measure || 
            lrsEvent.ReferenceOffsetType == EventReferenceOffsetType.Station)
        {
          //Create event pipe with current route's new measures information
          var eventPipe = new LineEventsPipe(OperationTime, RouteId, mTolerance, FirstM, LastM, false);
          // Same interval logic as the point branch; a false result (empty or zero-length span)
          // skips the table.
          double minM, maxM;

          //Retrieve the line events that may be impacted by the event
          if (!GetAffectedEventsInterval(out minM, out maxM))
            return; // Check to see if both Measures are the same and then cancel processing
          eventPipe.OriginalEvents = GetLineEvents(RouteId, lrsEvent, lineEventRepository, minM, maxM, mTolerance);
          // Unlike the point version, the line stages take no tolerance.
          ApplyRetireLineBehavior(eventPipe, retireBehaviorType, calibrateBehaviorType, lrsEvent.IsFeaturized);
          GenerateShapes(eventPipe, lrsEvent.IsFeaturized, routeGeometry);
          lineEventRepository.Update(eventPipe.RetiredEvents);
          lineEventRepository.Add(eventPipe.NewEvents);
        }
        else //Regenerate geometry since this is event offset type
        {
          //Regenerate shapes for retired line events
          LineEventsRegenerateShape_ReferenceOffset(RouteId, lrsEvent, lineEventRepository, RetiredPortion, OperationTime,
                                                       eventTable as IFeatureClass, routeGeometry, _lrs, _network, true, mTolerance);
          if (IsPerformDownstreamCalibration) //If the downstream route was re-calibrated
            LineEventsRegenerateShape_ReferenceOffset(RouteId, lrsEvent, lineEventRepository, DownStreamPortion, OperationTime,
                                                      eventTable as IFeatureClass, routeGeometry, _lrs, _network, true, mTolerance);  
        }
      }
    }

    /// <summary>
    /// Runs up to three stages on the pipe in a fixed order: snapping in overlapped portions
    /// (reassign only), then the retired portion, then the downstream portion, logging the pipe
    /// state after each one. A featurized table forces the retired and downstream stages even for
    /// constant behaviors.
    /// </summary>
    public void ApplyRetireLineBehavior(LineEventsPipe lineEventsPipe, EventBehaviorType retireBehaviorType, EventBehaviorType calibrateBehaviorType, bool isEventFeaturized)
    {
      Logger.Debug("Original line events:");
      lineEventsPipe.LogState();
      if (retireBehaviorType == EventBehaviorType.EventIsReassigned)
      {
        SnapEventsInOverlappedPortion(lineEventsPipe);
        Logger.Debug("Line events after handling snap portion:");
        lineEventsPipe.LogState();
      }

      //Only handle changes when measure behavior types have changed
      if (retireBehaviorType != EventBehaviorType.EventMeasureConstant || isEventFeaturized)
      {
        HandleLineEventsInRetiredPortion(retireBehaviorType, lineEventsPipe);
        Logger.Debug("Line events after handling retire portion:");
        lineEventsPipe.LogState();
      }
      //If the downstream portion of the route has been re-calibrated and there's a change in behavior for the calibrated activity
      if (IsPerformDownstreamCalibration && (calibrateBehaviorType != EventBehaviorType.EventMeasureConstant || isEventFeaturized))
      {
        HandleLineEventsInCalibratedPortion(calibrateBehaviorType, lineEventsPipe, DownStreamPortion);
        Logger.Debug("Line events after handling downstream portion:");
        lineEventsPipe.LogState();
      }
    }
    
    /// <summary>
    /// Same staging as ApplyRetireLineBehavior. mTolerance is used only to widen the downstream
    /// range in HandlePointEventsInCalibratedPortion.
    /// </summary>
    public void ApplyRetirePointBehavior(PointEventsPipe pointEventsPipe, EventBehaviorType retireBehaviorType, EventBehaviorType calibrateBehaviorType, bool isEventFeaturized, double mTolerance)
    {
      Logger.Debug("Original point events:");
      pointEventsPipe.LogState();
      //SnapToRoute only the events who end up contained by the retired portion of the route
      if (retireBehaviorType == EventBehaviorType.EventIsReassigned)
      {
        SnapEventsInOverlappedPortion(pointEventsPipe);
        Logger.Debug("Point events after handling snap portion:");
        pointEventsPipe.LogState();
      }

      //Only handle changes when measure behavior types have changed
      if (retireBehaviorType != EventBehaviorType.EventMeasureConstant || isEventFeaturized)
      {
        HandlePointEventsInRetiredPortion(retireBehaviorType, pointEventsPipe);
        Logger.Debug("Point events after handling retire portion:");
        pointEventsPipe.LogState();
      }
      //If the downstream portion of the route has been re-calibrated and there's a change in behavior for the calibrated activity
      if (IsPerformDownstreamCalibration && (calibrateBehaviorType != EventBehaviorType.EventMeasureConstant || isEventFeaturized))
      {
        HandlePointEventsInCalibratedPortion(calibrateBehaviorType, pointEventsPipe, DownStreamPortion, mTolerance);
        Logger.Debug("Point events after handling downstream portion:");
        pointEventsPipe.LogState();
      }
    }

    #endregion

    #region Methods (private)

    /// <summary>
    /// Constant measure preserves the measures in the retired range. Measure-changes, retire and
    /// reassign all retire point events there. Any other behavior leaves the pipe unchanged.
    /// Exceptions are logged and rethrown.
    /// </summary>
    private void HandlePointEventsInRetiredPortion(EventBehaviorType behaviorType, PointEventsPipe pointEventsPipe)
    {
      try
      {
        double oldFromMeasure = RetiredPortion.OldFromMeasure, oldToMeasure = RetiredPortion.OldToMeasure;
        if (IsUseWholeRoute)
        {
          oldFromMeasure = double.NegativeInfinity;
          oldToMeasure = double.PositiveInfinity;
        }
        switch (behaviorType)
        {
          case EventBehaviorType.EventMeasureConstant:
            pointEventsPipe.PreserveMeasure(oldFromMeasure, oldToMeasure, false);
            break;
          case EventBehaviorType.EventMeasureChanges:
          case EventBehaviorType.EventRetires:
          case EventBehaviorType.EventIsReassigned:
            pointEventsPipe.Retire(oldFromMeasure, oldToMeasure, false);
            break;
        }
      }
      catch (Exception ex)
      {
        Logger.ErrorException(ex.Message, ex);
        throw;
      }
    }

    /// <summary>
    /// A null segment means there is no downstream portion to handle. For measure-changes and
    /// reassign, the range is widened by 1.1 tolerances on each side. Example: old 10–20 with
    /// tolerance 0.001 becomes 9.9989–20.0011, so points just past either end are included.
    /// </summary>
    private void HandlePointEventsInCalibratedPortion(EventBehaviorType calibrateBehaviorType,
      PointEventsPipe pointEventsPipe, ModifiedSegment segmentInfo, double mTolerance)
    {
      if (segmentInfo == null)
        return;
      try
      {
        switch (calibrateBehaviorType)
        {
          case EventBehaviorType.EventMeasureConstant:
            pointEventsPipe.PreserveMeasure(segmentInfo.OldFromMeasure, segmentInfo.OldToMeasure, true);
            break;
          case EventBehaviorType.EventMeasureChanges:
          case EventBehaviorType.EventIsReassigned:
            pointEventsPipe.PreserveLocation(segmentInfo.OldFromMeasure - 1.1 * mTolerance, segmentInfo.OldToMeasure + 1.1*mTolerance, segmentInfo);
            break;
          case EventBehaviorType.EventRetires:
            pointEventsPipe.Retire(segmentInfo.OldFromMeasure, segmentInfo.OldToMeasure, false);
            break;
        }
      }
      catch (Exception ex)
      {
        Logger.ErrorException(ex.Message, ex);
        throw;
      }
    }

    /// <summary>
    /// Unlike points, line events under measure-changes or reassign are split at the range ends
    /// rather than retired; only the retire behavior retires them.
    /// </summary>
    private void HandleLineEventsInRetiredPortion(EventBehaviorType behaviorType, LineEventsPipe lineEventsPipe)
    {
      try
      {
        var oldFromMeasure = RetiredPortion.OldFromMeasure;
        var oldToMeasure = RetiredPortion.OldToMeasure;
        if (IsUseWholeRoute)
        {
          oldFromMeasure = double.NegativeInfinity;
          oldToMeasure = double.PositiveInfinity;
        }
        switch (behaviorType)
        {
          case EventBehaviorType.EventMeasureConstant:
            lineEventsPipe.PreserveMeasure(oldFromMeasure, oldToMeasure, false);
            break;
          case EventBehaviorType.EventMeasureChanges:
          case EventBehaviorType.EventIsReassigned:
            lineEventsPipe.Split(oldFromMeasure, oldToMeasure, true);
            break;
          case EventBehaviorType.EventRetires:
            lineEventsPipe.Retire(oldFromMeasure, oldToMeasure, false);
            break;
        }
      }
      catch (Exception ex)
      {
        Logger.ErrorException(ex.Message, ex);
        throw;
      }
    }

    /// <summary>
    /// Static because it uses only its arguments. The single segment is wrapped in a list for
    /// PreserveLocation, and unlike the point version the range is not widened by the tolerance.
    /// </summary>
    private static void HandleLineEventsInCalibratedPortion(EventBehaviorType calibrateBehaviorType, LineEventsPipe lineEventsPipe, ModifiedSegment recalibratedPortion)
    {
      if (recalibratedPortion == null)
        return;

      try
      {
        switch (calibrateBehaviorType)
        {
          case EventBehaviorType.EventMeasureConstant:
            lineEventsPipe.PreserveMeasure(recalibratedPortion.OldFromMeasure, recalibratedPortion.OldToMeasure, false);
            break;
          case EventBehaviorType.EventMeasureChanges:
          case EventBehaviorType.EventIsReassigned:
            var recalibratedPortions = new List<ModifiedSegment> { recalibratedPortion };
            lineEventsPipe.PreserveLocation(recalibratedPortion.OldFromMeasure, recalibratedPortion.OldToMeasure, recalibratedPortions);
            break;
          case EventBehaviorType.EventRetires:
            lineEventsPipe.Retire(recalibratedPortion.OldFromMeasure, recalibratedPortion.OldToMeasure, false);
            break;
        }
      }
      catch (Exception ex)
      {
        Logger.ErrorException(ex.Message, ex);
        throw;
      }
    }

    /// <summary>
    /// Hands every overlapped portion and the retired range to the pipe; RetiredPortion must be
    /// non-null here.
    /// </summary>
    private void SnapEventsInOverlappedPortion(IEventsPipe eventsPipe)
    {
      if (eventsPipe == null)
        return;

      eventsPipe.SnapToRoute(OverlappedPortions, RetiredPortion.OldFromMeasure, RetiredPortion.OldToMeasure);
    }

    /// <summary>
    /// Takes the union span of the valid overlapped portions and the retired and downstream old
    /// measures, skipping NaN ends. Because it starts at +∞/−∞, it returns false when nothing
    /// contributes. Example: retired 5–10 and downstream 10–30 give 5–30 and true; a lone 7–7
    /// portion gives false.
    /// </summary>
    private bool GetAffectedEventsInterval(out double minM, out double maxM)
    {
      minM = double.PositiveInfinity;
      maxM = double.NegativeInfinity;

      //Take the overlapped portions into account
      if (OverlappedPortions != null)
      {
        foreach (ModifiedRouteSegment overlappedPortion in OverlappedPortions)
        {
          if (overlappedPortion == null || !overlappedPortion.IsValid())
            continue;
          if (minM > overlappedPortion.OldFromMeasure)
            minM = overlappedPortion.OldFromMeasure;
          if (maxM < overlappedPortion.OldToMeasure)
            maxM = overlappedPortion.OldToMeasure;
        }
      }

      //Take the retired portion into account
      if (RetiredPortion != null)
      {
        if (!double.IsNaN(RetiredPortion.OldFromMeasure) && minM > RetiredPortion.OldFromMeasure)
          minM = RetiredPortion.OldFromMeasure;
        if (!double.IsNaN(RetiredPortion.OldToMeasure) && maxM < RetiredPortion.OldToMeasure)
          maxM = RetiredPortion.OldToMeasure;
      }

      //Take the downstream portion into account
      if (DownStreamPortion != null)
      {
        if (!double.IsNaN(DownStreamPortion.OldFromMeasure) && minM > DownStreamPortion.OldFromMeasure)
          minM = DownStreamPortion.OldFromMeasure;
        if (!double.IsNaN(DownStreamPortion.OldToMeasure) && maxM < DownStreamPortion.OldToMeasure)
          maxM = DownStreamPortion.OldToMeasure;
      }

      return minM < maxM;
    }

    /// <summary>
    /// Works only for featurized tables. Builds a map from route id to shape: the current route
    /// uses the passed polyline, and each distinct other route named by the overlapped portions is
    /// queried at OperationTime. The HashSet and the RouteId exclusion keep the dictionary keys
    /// unique, so Add cannot throw on a duplicate.
    /// </summary>
    private void GenerateShapes(IEventsPipe eventPipe, bool isEventFeaturized, IPolyline routePolyline)
    {
      if (!isEventFeaturized || eventPipe == null)
        return;

      //Collect the other routes the events may have been reassigned to
      var otherRouteIds = new HashSet<string>();
      foreach (ModifiedRouteSegment overlappedPortion in OverlappedPortions)
      {
        if (overlappedPortion != null && overlappedPortion.NewRouteId != RouteId)
          otherRouteIds.Add(overlappedPortion.NewRouteId);
      }

      var routeShapes = new Dictionary<string, IPolyline> { { RouteId, routePolyline } };
      foreach (var otherRouteId in otherRouteIds)
        routeShapes.Add(otherRouteId, RouteGeometry.QueryRouteShape(_lrs, _network, otherRouteId, OperationTime, _networkFeatureClass));

      eventPipe.GenerateShapes(routeShapes);
    }

    #endregion

    #region class private members

    /// <summary>
    /// Shared by all instances; the handlers log exceptions here before rethrowing.
    /// </summary>
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    #endregion
  }
}
