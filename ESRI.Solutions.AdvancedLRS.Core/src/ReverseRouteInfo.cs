/*
 * Applies a reverse-route edit to the events on one route. It resolves the reverse behavior and,
 * for measure- or station-referenced point events and measure-referenced line events, loads the
 * events within the reversed portion's old measures. These events go to the inherited constant,
 * change-measure or retire routines; other reference types only get their shapes regenerated over
 * the reversed portion. Exceptions inside the handlers are logged and not rethrown.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods.ArgumentValidation;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;

namespace ESRI.Solutions.AdvancedLRS.Core
{
  public class ReverseRouteInfo : RouteEditActivityInfo
  {

    #region Fields

    private Lrs _lrs;
    private Network _network;
    private IFeatureClass _networkFeatureClass;

    #endregion

    #region Properties

    [XmlElement]
    public ModifiedSegment ReversedPortion { get; set; }

#endregion

    #region Constructor

    /// <summary>
    /// Sets these base-class flags for every reverse activity, including instances created by XML
    /// deserialization, which goes through this parameterless constructor.
    /// </summary>
    public ReverseRouteInfo()
    {
      AllowUnorderedMs = false; ReverseOutOfRangeMs = true;
    }

    #endregion

    #region Methods (public)

    /// <summary>
    /// Label line followed by the reversed portion, or the Null resource when it is missing.
    /// </summary>
    public override string ToString()
    {
      return Properties.Resources.ReverseActivityLabel + Environment.NewLine + 
        string.Format(Properties.Resources.ReversedPortion, ReversedPortion == null ? Properties.Resources.Null : ReversedPortion.ToString());
    }

    /// <summary>
    /// Every table is passed on; ApplyBehavior itself returns early for constant, non-featurized
    /// tables.
    /// </summary>
    public override bool ShouldEventsBeModifed(IEnumerable<EventBehavior> eventBehaviors, EventTable lrsEvent)
    {      
      return true;
    }

    public override void ApplyBehavior(IEnumerable<EventBehavior> eventBehaviors, EventTable lrsEvent, ITable eventTable,
                                       Lrs lrs, Network network, IFeatureClass networkFeatureClass,
                                       IProgressDialogObjects progressDialogObjects)
    {      
      _lrs = lrs;
      _network = network;
      _networkFeatureClass = networkFeatureClass;
      var mTolerance = networkFeatureClass.GetMTolerance();

      var reverseBehaviorType = FindEventBehaviorType(lrsEvent, eventBehaviors, ActivityTypes.ReverseRoute);
      if (DoNotApplyEventBehaviors)
        reverseBehaviorType = EventBehaviorType.EventMeasureConstant;

      // With a constant behavior, only a featurized table needs work, because its shapes follow
      // the reversed route geometry.
      if (reverseBehaviorType == EventBehaviorType.EventMeasureConstant && !lrsEvent.IsFeaturized)
        return;

      //Get updated route shape geometry if table is featurized
      IPolyline routeGeometry = null;
      if (lrsEvent.IsFeaturized)
      {
        // Queried once at OperationTime and shared by the handlers and the regeneration; null for
        // non-featurized tables.
        routeGeometry = RouteGeometry.QueryRouteShape(_lrs, _network, RouteId, OperationTime, _networkFeatureClass);
      }

      if (lrsEvent.IsPointEvent)
      {
        var pointEventRepository = new PointEventRepository(eventTable, lrsEvent, OperationTime, false);
        //Handle events referenced by measure or station
        if (lrsEvent.ReferenceOffsetType == EventReferenceOffsetType.Measure ||
            lrsEvent.ReferenceOffsetType == EventReferenceOffsetType.Station)
        {
          HandlePointEventsInReversedPortion(reverseBehaviorType, lrsEvent, pointEventRepository, routeGeometry, progressDialogObjects, mTolerance);
        }
        else //Regenerate geometry
        {
          PointEventsRegenerateShape_ReferenceOffset(RouteId, lrsEvent, pointEventRepository, ReversedPortion, OperationTime,
                                                       eventTable as IFeatureClass, routeGeometry, _lrs, _network, true, mTolerance);
        }
      }
      else //Line event
      {
        var lineEventRepository = new LineEventRepository(eventTable, lrsEvent, OperationTime, false);
        //Handle events referenced by measure
        if (lrsEvent.ReferenceOffsetType == EventReferenceOffsetType.Measure)
        {
          HandleLineEventsInReversedPortions(reverseBehaviorType, lrsEvent, lineEventRepository, routeGeometry, progressDialogObjects, mTolerance); 
        }
        else //Regenerate geometry
        {
          LineEventsRegenerateShape_ReferenceOffset(RouteId, lrsEvent, lineEventRepository, ReversedPortion, OperationTime,
                                                      eventTable as IFeatureClass, routeGeometry, _lrs, _network, true, mTolerance);
        }        
      }
    }

    #endregion

    #region Methods (private)

    /// <summary>
    /// Repeats the caller's checks so the method stands on its own. It reads the events between the
    /// reversed portion's old from and to measures and stops on a null or empty result. A thrown
    /// exception is logged only, so it does not reach ApplyBehavior's caller.
    /// </summary>
    private void HandlePointEventsInReversedPortion(EventBehaviorType reverseBehaviorType, EventTable lrsEvent,
                      PointEventRepository pointEventRepository, IPolyline routePolyline, IProgressDialogObjects progressDialogObjects, double mTolerance)
    {
      if (reverseBehaviorType == EventBehaviorType.EventMeasureConstant && !lrsEvent.IsFeaturized)
        return;

      if (lrsEvent.ReferenceOffsetType != EventReferenceOffsetType.Measure && 
          lrsEvent.ReferenceOffsetType != EventReferenceOffsetType.Station)
        return;

      var pointEvents = GetPointEvents(RouteId, lrsEvent, pointEventRepository, ReversedPortion.OldFromMeasure,
                                       ReversedPortion.OldToMeasure, mTolerance);

      if (pointEvents == null || pointEvents.Count == 0)
        return;
      
      try
      {
        switch (reverseBehaviorType)
        {
          case EventBehaviorType.EventMeasureConstant:
            PointEventMeasureConstant(pointEvents, lrsEvent.EventId, pointEventRepository, routePolyline,
                                      progressDialogObjects);
            break;
          case EventBehaviorType.EventMeasureChanges:
          case EventBehaviorType.EventIsReassigned:
            PointEventChangeMeasure(pointEvents, lrsEvent.EventId, pointEventRepository, ReversedPortion,
                                    routePolyline, progressDialogObjects);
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
    /// Same pattern as the point handler. The reversed portion is wrapped in a list for
    /// LineEventChangeMeasures, which also receives mTolerance; errors are logged and swallowed.
    /// </summary>
    private void HandleLineEventsInReversedPortions(EventBehaviorType reverseBehaviorType, EventTable lrsEvent,
                                                    LineEventRepository lineEventRepository, IPolyline routePolyline, 
                                                    IProgressDialogObjects progressDialogObjects, double mTolerance)
    {
      if (reverseBehaviorType == EventBehaviorType.EventMeasureConstant && !lrsEvent.IsFeaturized)
        return;

      if (lrsEvent.ReferenceOffsetType != EventReferenceOffsetType.Measure &&
          lrsEvent.ReferenceOffsetType != EventReferenceOffsetType.Station)
        return;

      var lineEvents = GetLineEvents(RouteId, lrsEvent, lineEventRepository, ReversedPortion.OldFromMeasure, ReversedPortion.OldToMeasure, mTolerance);
      if (lineEvents == null || lineEvents.Count == 0)
        return;

      try
      {
        switch (reverseBehaviorType)
        {
          case EventBehaviorType.EventMeasureConstant:
            LineEventMeasureConstant(lineEvents, lrsEvent, lineEventRepository, routePolyline, progressDialogObjects);
            break;
          case EventBehaviorType.EventMeasureChanges:
          case EventBehaviorType.EventIsReassigned:
            var reversedPortions = new List<ModifiedSegment> {ReversedPortion};
            LineEventChangeMeasures(lineEvents, lrsEvent, lineEventRepository, reversedPortions, routePolyline,
                                    progressDialogObjects, mTolerance);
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

    #endregion

    #region class private members

    /// <summary>
    /// Shared by all instances and used only to log handler exceptions.
    /// </summary>
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    #endregion
  }
}
