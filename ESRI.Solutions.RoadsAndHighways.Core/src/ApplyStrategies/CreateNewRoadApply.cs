/*
 * Creates a new route from the selected redline and centerlines and carries the route's existing
 * events over to it. DoApply validates the extension and records the route edit. It then gives
 * each selected centerline a RoadwayId and turns the centerlines into source geometries. Next it
 * splits the route's pre-existing events at the time-slice dates. For each consecutive pair of
 * slice dates it writes centerline sequences, calibration points and the network route, adds
 * intermediate points to self-closing loops, and relocates the events on the new route shape. The
 * redline's dates are overwritten for each period, and editor event listening is paused while
 * event tables are edited.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.RoadsAndHighways.Core.Classes;
using Redline = ESRI.Solutions.RoadsAndHighways.Core.Classes.Redline;
using ESRI.Solutions.RoadsAndHighways.Core.Editors;
using ESRI.Solutions.RoadsAndHighways.Core.ExtensionMethods.RoadsAndHighways;
using ESRI.Solutions.RoadsAndHighways.Core.Helpers;
using ESRI.Solutions.RoadsAndHighways.Core.Properties;
using NLog;
using Centerline = ESRI.Solutions.AdvancedLRS.Core.Centerline;
using Network = ESRI.Solutions.AdvancedLRS.Core.Network;

namespace ESRI.Solutions.RoadsAndHighways.Core.ApplyStrategies
{
    /// <summary>
    /// Create New Apply
    /// </summary>
    public class CreateNewRoadApply : ITransCoreApply
    {
        /// <summary>
        /// Shared NLog logger; the helper methods log the exceptions they catch through it instead
        /// of rethrowing them.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        #region Public Properties and Methods

        /// <summary>
        /// Get the Name of the Apply
        /// </summary>
        public string Name { get { return CorePublicConsts.ActivityNameCreateRoute; } }

        /// <summary>
        /// Apply the route creation
        /// </summary>
        /// <param name="ext">The HighwaysToolsExtension</param>
        /// <param name="dataObject">The activity</param>
        /// <returns>The result of the apply Success - Completed//Cancelled - user pressed esc//Failed - process error</returns>
        public EnumTransCoreApplyReturnValues DoApply(IHighwaysToolsShared ext, ActivityDataObject dataObject)
        {
            // The progress total is 6000: 1000 for validating, 1000 for the centerline step, and
            // four steps of 1000/(n-1) in each of the n-1 slice periods. Those four steps add up
            // to about 4000, and integer division can leave them a little short. The dialog is
            // hidden in the finally block on every exit.
            ProgDialogObjects pdo = ext.CreateProg(Name, 6000, true);
            try
            {
                //have the selected objects been validated
                if (!ArcGISHelper.UpdateProgressDialog(pdo, 1000, CorePublicConsts.ProgressDialogValidating))
                {
                    return EnumTransCoreApplyReturnValues.Cancelled;
                }

                // Any non-success result from the extension check is returned to the caller
                // unchanged.
                EnumTransCoreApplyReturnValues validationResult = ValidationUtils.ExtensionValidation2(ext);
                if (validationResult != EnumTransCoreApplyReturnValues.Success)
                {
                    return validationResult;
                }

                // This redline supplies RouteId and dates for the rest of the method, and its
                // dates are rewritten inside the slice loop below.
                Redline redline = ext.RedlineSelected;
                redline.LogRedlineObjValues();

                //is the data creation cancelled
                if (!ArcGISHelper.UpdateProgressDialog(pdo, 1000, CorePublicConsts.ProgressDialogUpdatingCl))
                {
                    return EnumTransCoreApplyReturnValues.Cancelled;
                }
                //write route to pe
                RouteEditActivityInfoWriter.Create(ext, redline);

                //update each selectedCenterline with a RoadwayId
                CenterlineEditor centerlineEditor = new CenterlineEditor(ext);
                // RoadwayIds must be set before ConvertSelectedCenterlines, which copies each
                // centerline's RoadwayId into sgList. Centerlines that already have a RoadwayId
                // keep it.
                foreach (Centerline cl_Obj in ext.SelectedCenterlines)
                {
                    if (!cl_Obj.RoadwayId.HasValue)
                        cl_Obj.RoadwayId = centerlineEditor.UpdateNewCenterline(cl_Obj.ObjectId);
                }

                //get list of source geometries
                List<Guid?> sgList;
                List<SourceGeometry> sourceGeometries;
                // sgList gets one entry per selected centerline, so it is empty only when no
                // centerline is selected. sourceGeometries can hold more entries than sgList
                // because multipart shapes are split.
                ConvertSelectedCenterlines(ext, out sgList, out sourceGeometries);
                if (sgList.Count == 0)
                {
                    Logger.Debug("No Centerline RoadWayId");
                    return EnumTransCoreApplyReturnValues.Failed;
                }

                //create a CalibrationPoint object for each end of each SelectedCenterline 
                CalibrationPointEditor calibrationPointEditor = new CalibrationPointEditor(ext);

                //create a CenterlineSequence for each RoadwayId
                CenterlineSequenceEditor centerlineSequenceEditor = new CenterlineSequenceEditor(ext);

                //create route, update label points, create calpoints and route events
                NetworkPersistenceManager npm = new NetworkPersistenceManager(ext.Lrs, ext.Network);
                // These are the slice dates for the route between the redline's effective and
                // retire dates. Consecutive pairs become the periods handled by the loop below.
                List<DateTime?> timeSlices = calibrationPointEditor.GetTimeSlices(ext.Network, redline.RouteId, redline.EffectiveDate, redline.RetireDate);
                // Events are cut at the slice boundaries once, before any period is written. An
                // event that spans several periods is split into one row per period, and
                // UpdatePreexistingEvents later relocates each row by date overlap.
                if (!TimeSlicePreexistingEvents(ext, ext.Lrs, ext.Network, redline.RouteId, timeSlices))
                {
                    Logger.Error("Unable to time slice preexisting events");
                    return EnumTransCoreApplyReturnValues.Failed;
                }
                // The original redline dates are kept because the loop overwrites them with each
                // period's bounds. They are restored only after the loop completes, so a return
                // from inside the loop leaves the last period's dates on the redline.
                DateTime? redlineStartDate = redline.EffectiveDate;
                DateTime? redlineRetireDate = redline.RetireDate;
                // Runs Count-1 times, once per consecutive pair. Example: slices [A, B, C] give
                // period A–B at i=0 and B–C at i=1. With one slice or fewer the body never runs,
                // so the 1000/(Count-1) divisions below never divide by zero.
                for (int i = 0; (i + 1) <= timeSlices.Count - 1; i++ )
                {
                    DateTime? startDate = timeSlices[i];
                    DateTime? retireDate = timeSlices[i + 1];
                    redline.EffectiveDate = startDate;
                    redline.RetireDate = retireDate;
                    //iterate through time slices
                    if (!ArcGISHelper.UpdateProgressDialog(pdo, 1000/(timeSlices.Count-1), CorePublicConsts.ProgressDialogUpdatingClSeq))
                    {
                        return EnumTransCoreApplyReturnValues.Cancelled;
                    }

                    //create a CenterlineSequence for each RoadwayId
                    centerlineSequenceEditor.AddSgListToTable(redline.RouteId, sgList, redline.EffectiveDate, redline.RetireDate);

                    if (!ArcGISHelper.UpdateProgressDialog(pdo, 1000/(timeSlices.Count-1), CorePublicConsts.ProgressDialogUpdatingCp))
                    {
                        return EnumTransCoreApplyReturnValues.Cancelled;
                    }

                    // Calibration points are written with the redline's from and to measures in
                    // every period. They use the source geometries built once before the loop.
                    calibrationPointEditor.AddCalPointsForSgListForNewRoute(ext.RedlineSelected.RouteId,
                                                                            ext.RedlineSelected.FromMeasure,
                                                                            ext.RedlineSelected.ToMeasure,
                                                                            sourceGeometries);

                    if (!ArcGISHelper.UpdateProgressDialog(pdo, 1000/(timeSlices.Count-1), CorePublicConsts.ProgressDialogUpdatingRoute))
                    {
                        return EnumTransCoreApplyReturnValues.Cancelled;
                    }




                    // Creates the network route for this period. The returned id is used below as
                    // the object id when reading the route name from the persisted network feature
                    // class.
                    int netRouteID = npm.CreateRoute(redline.RouteId, redline.RouteIdAsList, redline.OptionalRouteAttributes, redline.EffectiveDate, redline.RetireDate);
                    // The route shape is read at the period's effective date. If that is null, it
                    // is read at ten minutes before the retire date, and if both are null, with no
                    // date. Example: a period with no start and retire date R is queried at R
                    // minus 10 minutes.
                    IPolyline routeGeom = RouteGeometry.QueryRouteShape(ext.Lrs, ext.Network, redline.RouteId, redline.EffectiveDate != null ? redline.EffectiveDate : (redline.RetireDate != null ? redline.RetireDate.Value.AddMinutes(-10) : (DateTime?)null));

                    string routeName = null;
                    // routeName stays null when the network has no route name field, and that null
                    // is then written to every relocated event.
                    if (ext.Network.SupportsRouteName)
                    {
                        IFeature routeFeature = ext.PersistedNetworkFeatureClass.GetFeature(netRouteID);
                        FieldInfo fiRouteName = new FieldInfo(ext.Network.RouteNameFieldName, routeFeature.Fields);
                        routeName = routeFeature.GetValue(fiRouteName).ToNullableString();
                    }

                    // Runs after CreateRoute so the new route can be found when its sequences and
                    // routes are looked up at startDate.
                    AddIntermediatePointsFoLoopRoutes(ext, ext.Lrs, startDate, redline.RouteId);
                    // Events whose dates overlap this period are relocated on routeGeom. Failures
                    // inside this call are logged and not returned, so the loop goes on to the
                    // next period.
                    UpdatePreexistingEvents(ext, ext.Lrs, ext.Network, routeGeom, redline.RouteId, routeName, startDate, retireDate);

                    if (!ArcGISHelper.UpdateProgressDialog(pdo, 1000/(timeSlices.Count-1), CorePublicConsts.ProgressDialogUpdatingUpdatingEvents))
                    {
                        return EnumTransCoreApplyReturnValues.Cancelled;
                    }
                }
                redline.EffectiveDate = redlineStartDate;
                redline.RetireDate = redlineRetireDate;
            }
            finally
            {
                // Hides the dialog whether the method returns normally, is cancelled, fails or
                // throws.
                if (pdo != null)
                {
                    pdo.ProgDialog.HideDialog();
                }
            }
            // Reached only when every period has completed; all early exits return Cancelled or
            // Failed from inside the try.
            return EnumTransCoreApplyReturnValues.Success;
        }
        #endregion

        #region Utilities Methods
        /// <summary>
        /// AddIntermediatePointsFoLoopRoutes
        /// </summary>
        /// <param name="extension">esri roads and highways extension</param>
        /// <param name="lrs">Advanced LRS object</param>
        /// <param name="tvd">temporal view date of route</param>
        /// <param name="routeId">routeId of route</param>
        private void AddIntermediatePointsFoLoopRoutes(IHighwaysToolsShared extension, Lrs lrs, DateTime? tvd, string routeId)
        {
            //A selfclosing loop route causes a problem with Advanced LRS - it is treated as having zero length. 
            //This "fixes" that, adding an intermediate point at the "loop point".
            //It requires that all the looped centerlines have the same routeId.

            //Get centerline sequences for the route
            CenterlineSequenceRepository dal = new CenterlineSequenceRepository(lrs, false) {TemporalViewDate = tvd};
            // Reads the sequences of routeId in the extension's network as of tvd; a null result
            // is treated as no sequences.
            List<CenterlineSequence> csList = dal.GetMultipleByRouteId(extension.Network.NetworkId, routeId);
            if (csList == null) csList = new List<CenterlineSequence>();

            //now get their centerlines
            IQueryFilter qf;
            List<CenterlineSequence> cs2 = new List<CenterlineSequence>();
            // RoadwayIds are queried in batches of at most 1000 values per IN list. Example: 2500
            // sequences give 2500/1000 = 2 batches plus 1 for the remainder, so 3 queries covering
            // indexes 0–999, 1000–1999 and 2000–2499. With no sequences, no query runs.
            const int numberOfOrQueries = 1000;
            int iterations = csList.Count / numberOfOrQueries;
            if(csList.Count % numberOfOrQueries != 0){ iterations += 1; }
            for (int i = 0; i < iterations; i++)
            {
                qf = new QueryFilterClass();
                int limit = (i + 1) * numberOfOrQueries;                
                for (int j = i*numberOfOrQueries; j < csList.Count && j < limit; j++)
                {
                    // The last id of a batch closes the list: the accumulated "'a','b'," text is
                    // wrapped as RoadwayId IN ('a','b','c'). Every earlier id is appended with a
                    // trailing comma. Each RoadwayId must have a value, because .Value is read.
                    if(j==(csList.Count - 1) || j==limit-1)
                    {
                        qf.WhereClause = lrs.FieldNames.CenterlineSequence.RoadwayId + " IN (" + qf.WhereClause + csList[j].RoadwayId.Value.ToBracketedUpperCaseString().Enquote() + ")";
                    }
                    else
                    {
                        qf.WhereClause = qf.WhereClause + csList[j].RoadwayId.Value.ToBracketedUpperCaseString().Enquote() + ",";
                    }
                }

                // cs2 gathers every sequence that shares one of these RoadwayIds. This can include
                // rows of other routes and networks that use the same centerlines.
                cs2.AddRange(dal.GetMultipleAsList(qf));
            }
            // Rows without a network id or route id cannot be matched to a route, so they are
            // dropped.
            cs2 = cs2.Where(o => o.NetworkId.HasValue && !string.IsNullOrEmpty(o.RouteId)).ToList();

            //Loop through the selected centerlines one more time, checking if any is a self-closing loop
            foreach (var route in cs2.Select(o => Tuple.Create(
                                                                  o.NetworkId.Value, o.RouteId)).Distinct().ToList())
            {
                //get the relevant network
                Network network = lrs.Networks.Find(obj => obj.NetworkId == route.Item1);
                NetworkRouteRepository repo = new NetworkRouteRepository(lrs, network.NetworkId, false);
                IQueryFilter qfRoutes = new QueryFilterClass();
                // The route id is escaped and quoted as a string literal against the network's
                // persisted route id field.
                qfRoutes.WhereClause = network.PersistedFeatureClassRouteIdFieldName + "=" +
                                       route.Item2.EscapeSingleQuotes().Enquote();
                // Every route found with this id is tested, and each one whose shape is a
                // self-closing loop gets intermediate points.
                foreach (NetworkRoute r in repo.GetMultiple(qfRoutes))
                {
                    if (LollipopUtils.IsSelfclosingLoop(r.Shape as IPolyline))
                    {
                        LollipopUtils.AddIntermediatePointsForSelfclosingLoop(lrs, network, r);
                    }
                }
            }

        }

        /// <summary>
        /// Updates the points and polylines of existing events for a new route geom
        /// </summary>
        /// <param name="extension"></param>
        /// <param name="lrs"></param>
        /// <param name="network"></param>
        /// <param name="routePolyline"></param>
        /// <param name="routeId"></param>
        /// <param name="routeName"></param>
        /// <param name="retireDate"></param>
        /// <param name="startDate"></param>
        private void UpdatePreexistingEvents(IHighwaysToolsShared extension, Lrs lrs, Network network, IPolyline routePolyline, string routeId, string routeName, DateTime? startDate, DateTime? retireDate)
        {

            if (extension == null)
            {
                throw new ArgumentNullException("extension");
            }
            // The previous listening flag is saved and put back in finally, so the caller's
            // setting survives. Meanwhile, the edits below are made with editor event listening
            // paused.
            bool pauseEventHandler = extension.MxEditorEventsPauseListening;
            extension.MxEditorEventsPauseListening = true;
            try
            {
                //for each event table:
                //open the table for each of its row to be interpreted as a calibration point.
                foreach (EventTable eventTable in network.EventTables)
                {
                    // Only local event tables are opened and updated; all other tables are passed
                    // over.
                    if (eventTable.IsLocal)
                    {
                        ITable arcGisTable = null;
                        string errorMessage = null;
                        try
                        {
                            IName eventName = eventTable.GetEventTableIName(lrs, network);
                            // TryOpenEventTable catches its own errors and returns null. This
                            // catch therefore only sees exceptions raised while building the table
                            // name.
                            arcGisTable = TryOpenEventTable(eventName);
                        }
                        catch (Exception ex)
                        {
                            errorMessage = ex.Message;
                        }

                        // A table that cannot be opened shows an error and ends the whole method,
                        // so later event tables are not processed.
                        if (!String.IsNullOrEmpty(errorMessage) || arcGisTable == null)
                        {
                            if (!String.IsNullOrEmpty(errorMessage))
                            {
                                errorMessage = " (" + errorMessage + ")";
                            }
                            errorMessage = String.Format(Resources.CreateRouteActivity_EventUnavailable, eventTable.Name) + errorMessage;
                            MsgHelper.ShowErrorMesssage(errorMessage, Resources.Apply);
                            return;
                        }

                        if (arcGisTable == null)
                        {
                            MsgHelper.ShowErrorMesssage(String.Format(Resources.CreateRouteActivity_EventUnavailable, eventTable.Name), Resources.Apply);
                            return;
                        }

                        IQueryFilter qf;
                        // A table is skipped when its route id field is numeric and routeId is not
                        // an integer. Debug.Assert flags this in debug builds only.
                        if (!GetQueryFilterForEventTable(eventTable, arcGisTable, routeId, out qf))
                        {
                            Debug.Assert(false);
                            continue;
                        }

                        if (eventTable.IsPointEvent)
                        {
                            // Reads all of the route's point events. Only those whose date span
                            // overlaps this period are relocated and saved.
                            PointEventRepository registry = new PointEventRepository(arcGisTable, eventTable, DateTime.Now, false);
                            List<PointEvent> pointEvents = registry.GetMultipleAsList(qf);

                            //and locate them on the new route segment polyline
                            EventGeometry eventGeometryBuilder = new EventGeometry(lrs, network, eventTable, arcGisTable.Fields);
                            foreach (PointEvent pointEvent in pointEvents)
                            {
                                //extra if for rows affected by this new version
                                if (GenericUtils.TimeSpansOverlap(startDate, retireDate, pointEvent.FromDate, pointEvent.ToDate))
                                {
                                    IGeometry newGeom;
                                    LocatingError le;
                                    // Locating fills in a new geometry and a locating error. The
                                    // error's text is stored on the event together with the point
                                    // and the route name.
                                    eventGeometryBuilder.LocatePointEvent(routePolyline, pointEvent, out newGeom, out le);
                                    pointEvent.Shape = newGeom as IPoint;
                                    pointEvent.LocError = le.ToString();
                                    pointEvent.RouteName = routeName;
                                    registry.Update(pointEvent);
                                }
                            }
                        }
                        else
                        {
                            // Line events go through the same steps as point events, except that
                            // the located geometry is stored as a polyline.
                            LineEventRepository registry = new LineEventRepository(arcGisTable, eventTable, DateTime.Now, false);
                            List<LineEvent> lineEvents = registry.GetMultipleAsList(qf);
                            //and locate them on the new  route segment polyline
                            EventGeometry eventGeometryBuilder = new EventGeometry(lrs, network, eventTable, arcGisTable.Fields);
                            foreach (LineEvent lineEvent in lineEvents)
                            {
                                //extra if for rows affected by this new version
                                if (GenericUtils.TimeSpansOverlap(startDate, retireDate, lineEvent.FromDate, lineEvent.ToDate))
                                {
                                    IGeometry newGeom;
                                    LocatingError le;
                                    eventGeometryBuilder.LocateLineEvent(routePolyline, lineEvent, out newGeom, out le);
                                    lineEvent.Shape = newGeom as IPolyline;
                                    lineEvent.LocError = le.ToString();
                                    lineEvent.RouteName = routeName;
                                    registry.Update(lineEvent);
                                }
                            }
                        }
                    }
                }
                return;
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so DoApply continues as if the update
                // had succeeded.
                Logger.ErrorException(ex.Message, ex);
            }
            finally
            {
                extension.MxEditorEventsPauseListening = pauseEventHandler;
            }
            return;
        }

        /// <summary>
        /// Cuts the start/end points of pre-existing events at the ones in the timeslice list
        /// if points or polylines don't fell within the date range then their ToDate is updated. 
        /// Also, if points or polylines fall within the time slices then they are cut at the 
        /// point indicated. Function verifies the existance of local event tables.
        /// </summary>
        /// <param name="extension">HighwaysToolsExtension</param>
        /// <param name="lrs">Advanced LRS object</param>
        /// <param name="network">Advance LRS network object</param>
        /// <param name="routeId">route id that is being verified</param>
        /// <param name="timeSlices">list to use as the slice break points</param>
        /// <returns>boolean for succes on editing the preexisting events</returns>
        private bool TimeSlicePreexistingEvents(IHighwaysToolsShared extension, Lrs lrs, Network network, string routeId, List<DateTime?> timeSlices)
        {

            if (extension == null)
            {
                throw new ArgumentNullException("extension");
            }
            bool pauseEventHandler = extension.MxEditorEventsPauseListening;
            extension.MxEditorEventsPauseListening = true;
            try
            {
                //for each event table:
                //open the table for each of its row to be interpreted as a calibration point.
                DateTime? start = timeSlices[0];
                DateTime? retire = timeSlices[(timeSlices.Count-1)];
                foreach (EventTable eventTable in network.EventTables)
                {
                    if (eventTable.IsLocal)
                    {
                        ITable arcGisTable = null;
                        string errorMessage = null;
                        try
                        {
                            IName eventName = eventTable.GetEventTableIName(lrs, network);
                            arcGisTable = TryOpenEventTable(eventName);
                        }
                        catch (Exception ex)
                        {
                            errorMessage = ex.Message;
                        }

                        // Unlike in UpdatePreexistingEvents, a table that cannot be opened makes
                        // this method return false, which DoApply reports as Failed.
                        if (!String.IsNullOrEmpty(errorMessage) || arcGisTable == null)
                        {
                            if (!String.IsNullOrEmpty(errorMessage))
                            {
                                errorMessage = " (" + errorMessage + ")";
                            }
                            errorMessage = String.Format(Resources.CreateRouteActivity_EventUnavailable, eventTable.Name) + errorMessage;
                            MsgHelper.ShowErrorMesssage(errorMessage, Resources.Apply);
                            return false;
                        }

                        IQueryFilter qf;
                        if (!GetQueryFilterForEventTable(eventTable, arcGisTable, routeId, out qf))
                        {
                            Debug.Assert(false);
                            continue;
                        }

                        if (eventTable.IsPointEvent)
                        {
                            // All of the route's point events are read regardless of date. Only
                            // those overlapping the full slice range are cut.
                            PointEventRepository registry = new PointEventRepository(arcGisTable, eventTable, DateTime.Now, false);
                            List<PointEvent> pointEvents = registry.GetMultipleAsList(qf);
                            foreach (PointEvent pointEvent in pointEvents)
                            {
                                // The route geometry is located at the event's start date. When
                                // none is available, the event's shape is cleared and marked
                                // RouteGeometryUnavailable. These values are stored only if the
                                // event is saved by one of the cuts below.
                                IPolyline routePoly = RouteGeometry.Locate(extension.Lrs, extension.Network.NetworkId, routeId, pointEvent.FromDate);
                                if (routePoly == null || routePoly.IsEmpty)
                                {
                                    pointEvent.Shape = null;
                                    pointEvent.LocError = LocatingError.RouteGeometryUnavailable.ToString();
                                }
                                //extra if for rows affected by this new version
                                if (GenericUtils.TimeSpansOverlap(start, retire, pointEvent.FromDate, pointEvent.ToDate))
                                {
                                    DateTime? pointStart = pointEvent.FromDate;
                                    DateTime? pointRetire = pointEvent.ToDate;
                                    //Cut at beginning
                                    if(GenericUtils.CompareFromDates(pointStart, timeSlices[0]) == -1)
                                    {
                                        PointEvent copy = registry.AddCopy(pointEvent);
                                        copy.FromDate = pointStart;
                                        copy.ToDate = timeSlices[0];
                                        copy.Shape = pointEvent.Shape;
                                        copy.LocError = pointEvent.LocError;
                                        registry.Update(copy);
                                        pointStart = timeSlices[0];
                                        pointEvent.FromDate = pointStart;
                                        registry.Update(pointEvent);
                                    }
                                    //Cut at end
                                    if (GenericUtils.CompareToDates(pointRetire, timeSlices[timeSlices.Count - 1]) == 1)
                                    {
                                        PointEvent copy = registry.AddCopy(pointEvent);
                                        copy.FromDate = timeSlices[timeSlices.Count - 1];
                                        copy.ToDate = pointRetire;
                                        copy.Shape = pointEvent.Shape;
                                        copy.LocError = pointEvent.LocError;
                                        registry.Update(copy);
                                        pointRetire = timeSlices[timeSlices.Count - 1];
                                        pointEvent.ToDate = pointRetire;
                                        registry.Update(pointEvent);
                                    }
                                    //Cut in the middle
                                    for (int i = 1; i < timeSlices.Count; i++)
                                    {                                      
                                        if (GenericUtils.TimeSpansOverlap(pointStart, pointRetire, timeSlices[i - 1], timeSlices[i]))
                                        {
                                            PointEvent pointEditing;
                                            // A copy is made only when this is not the final
                                            // period and the slice end is before the event's
                                            // retire date. Otherwise the original row is reused,
                                            // so no extra row is left behind.
                                            if(i != timeSlices.Count-1 && GenericUtils.CompareToDates(timeSlices[i], pointRetire) == -1)
                                            {
                                                pointEditing = registry.AddCopy(pointEvent);
                                            }
                                            else
                                            {
                                                pointEditing = pointEvent;
                                            }
                                            // Each row starts at the later of the event start and
                                            // the period start.
                                            if (GenericUtils.CompareFromDates(pointStart, timeSlices[i - 1]) == 1)
                                            {
                                                pointEditing.FromDate = pointStart;
                                            }
                                            else
                                            {
                                                pointEditing.FromDate = timeSlices[i - 1];
                                            }
                                            // Each row ends at the earlier of the event retire
                                            // date and the period end.
                                            if (GenericUtils.CompareToDates(pointRetire, timeSlices[i]) == -1)
                                            {
                                                pointEditing.ToDate = pointRetire;
                                            }
                                            else
                                            {
                                                pointEditing.ToDate = timeSlices[i];
                                            }
                                            registry.Update(pointEditing);
                                            // pointStart moves to this row's end so the next
                                            // period continues from there. Once it reaches the
                                            // event's retire date, the loop stops.
                                            pointStart = pointEditing.ToDate;
                                            if (GenericUtils.CompareToDates(pointRetire, pointStart) != 1)
                                                break;
                                        }
                                    }
                                    
                                }
                            }
                        }
                        else
                        {
                            // Line events go through the same route check, edge cuts and middle
                            // cut as point events.
                            LineEventRepository registry = new LineEventRepository(arcGisTable, eventTable, DateTime.Now, false);
                            List<LineEvent> lineEvents = registry.GetMultipleAsList(qf);
                            foreach (LineEvent lineEvent in lineEvents)
                            {
                                IPolyline routePoly = RouteGeometry.Locate(extension.Lrs, extension.Network.NetworkId, routeId, lineEvent.FromDate);
                                if (routePoly == null || routePoly.IsEmpty)
                                {
                                    lineEvent.Shape = null;
                                    lineEvent.LocError = LocatingError.RouteGeometryUnavailable.ToString();
                                }
                                //extra if for rows affected by this new version
                                if (GenericUtils.TimeSpansOverlap(start, retire, lineEvent.FromDate, lineEvent.ToDate))
                                {
                                    DateTime? lineStart = lineEvent.FromDate;
                                    DateTime? lineRetire = lineEvent.ToDate;
                                    //Cut at beginning
                                    if (GenericUtils.CompareFromDates(lineStart, timeSlices[0]) == -1)
                                    {
                                        LineEvent copy = registry.AddCopy(lineEvent);
                                        copy.FromDate = lineStart;
                                        copy.ToDate = timeSlices[0];
                                        copy.Shape = lineEvent.Shape;
                                        copy.LocError = lineEvent.LocError;
                                        registry.Update(copy);
                                        lineStart = timeSlices[0];
                                        lineEvent.FromDate = lineStart;
                                        registry.Update(lineEvent);
                                        
                                    }
                                    //Cut at end
                                    if (GenericUtils.CompareToDates(lineRetire, timeSlices[timeSlices.Count - 1]) == 1)
                                    {
                                        LineEvent copy = registry.AddCopy(lineEvent);
                                        copy.FromDate = timeSlices[timeSlices.Count - 1];
                                        copy.ToDate = lineRetire;
                                        copy.Shape = lineEvent.Shape;
                                        copy.LocError = lineEvent.LocError;
                                        registry.Update(copy);
                                        lineRetire = timeSlices[timeSlices.Count - 1];
                                        lineEvent.ToDate = lineRetire;
                                        registry.Update(lineEvent);
                                    }
                                    //Cut in the middle
                                    for (int i = 1; i < timeSlices.Count; i++)
                                    {
                                        if (GenericUtils.TimeSpansOverlap(lineStart, lineRetire, timeSlices[i - 1], timeSlices[i]))
                                        {
                                            LineEvent lineEditing;
                                            // The rule for reusing the original row matches the
                                            // point-event branch, so the last piece of the event
                                            // is written to the original row.
                                            if (i != timeSlices.Count - 1 && GenericUtils.CompareToDates(timeSlices[i], lineRetire) == -1)
                                            {
                                                lineEditing = registry.AddCopy(lineEvent);
                                            }
                                            else
                                            {
                                                lineEditing = lineEvent;
                                            }
                                            if (GenericUtils.CompareFromDates(lineStart, timeSlices[i - 1]) == 1)
                                            {
                                                lineEditing.FromDate = lineStart;
                                            }
                                            else
                                            {
                                                lineEditing.FromDate = timeSlices[i - 1];
                                            }
                                            if (GenericUtils.CompareToDates(lineRetire, timeSlices[i]) == -1)
                                            {
                                                lineEditing.ToDate = lineRetire;
                                            }
                                            else
                                            {
                                                lineEditing.ToDate = timeSlices[i];
                                            }
                                            registry.Update(lineEditing);
                                            lineStart = lineEditing.ToDate;
                                            if (GenericUtils.CompareToDates(lineRetire, lineStart) != 1)
                                                break;
                                        }
                                    }
                                    
                                }
                            }
                        }
                    }
                }
                // Returned only after every local event table has been processed.
                return true;
            }
            catch (Exception ex)
            {
                Logger.ErrorException(ex.Message, ex);
                // Any exception is logged and reported as false, which DoApply turns into Failed.
                return false;
            }
            finally
            {
                extension.MxEditorEventsPauseListening = pauseEventHandler;
            }
        }

        /// <summary>
        /// Builds the query filter for event tables
        /// </summary>
        /// <param name="et">The Advanced LRS event table</param>
        /// <param name="eventT">The Arc object for the event tables</param>
        /// <param name="routeId">routId to check events for</param>
        /// <param name="qf">queryfilter to use to return events</param>
        /// <returns></returns>
        private bool GetQueryFilterForEventTable(EventTable et, ITable eventT, string routeId, out IQueryFilter qf)
        {
            // qf is left null whenever false is returned.
            qf = null;
            bool routeFieldIsString = eventT.Fields.IsStringFieldType(et.RouteIdFieldName);
            int dummy;
            // Example: routeId "A12" against a numeric route id field returns false, while "12"
            // against the same field builds a filter.
            if (!routeFieldIsString && !Int32.TryParse(routeId, out dummy))
            {
                return false;
            }

            qf = new QueryFilterClass();
            // Single quotes in routeId are escaped, and Enquote receives the field-type flag from
            // above.
            qf.WhereClause = et.RouteIdFieldName + " = " + routeId.EscapeSingleQuotes().Enquote(routeFieldIsString);
            return true;
        }

        /// <summary>
        /// Get a list of sourceGeoemtry objects from each phisical centerlines
        /// </summary>
        /// <param name="ext">Advanced LRS extention</param>
        /// <param name="sgList">List of roadway ids of the selected centerlines</param>
        /// <param name="sourceGeometries">List of source geometries completed </param>
        private void ConvertSelectedCenterlines(IHighwaysToolsShared ext, out List<Guid?> sgList, out List<SourceGeometry> sourceGeometries)
        {
            sgList = new List<Guid?>();
            sourceGeometries = new List<SourceGeometry>();
            foreach (ESRI.Solutions.AdvancedLRS.Core.Centerline obj in ext.SelectedCenterlines)
            {
                // The RoadwayId is added even when null; DoApply assigns missing ids before
                // calling this method.
                sgList.Add(obj.RoadwayId);

                IGeometryDef domainInfoCalPoint;
                double fmCalPoint, tmCalPoint, fzCalPoint, tzCalPoint;
                // The calibration point, centerline and redline domain values do not depend on
                // obj, yet they are fetched again for each centerline.
                ext.GetDomainInfoCalPoints(out domainInfoCalPoint, out fmCalPoint, out tmCalPoint, out fzCalPoint, out tzCalPoint);

                //center line domains
                IGeometryDef domainInfoCenterLine;
                double fmCenterLine, tmCenterLine, fzCenterLine, tzCenterLine;
                ext.GetDomainInfoCenterline(out domainInfoCenterLine, out fmCenterLine, out tmCenterLine, out fzCenterLine, out tzCenterLine);

                //redline domains
                IGeometryDef domainInfoRedline;
                double fzRedline, tzRedline;
                ext.GetZDomainInfoRedline(out domainInfoRedline, out fzRedline, out tzRedline);

                // sr1 comes from the redline feature class and sr2 from the centerline feature
                // class; both are passed to every source geometry.
                ISpatialReference sr1 = ext.Lrs.RedlineFeatureClass.GetSpatialReference();
                ISpatialReference sr2 = ext.Lrs.CenterlineFeatureClass.GetSpatialReference();

                //if the centerline is a multipart feature it must be broken up into individual scource geometries
                List<IGeometry> geoms = CenterlineSplitter.SplitMultipartPolyline(obj.Shape as IPolyline);
                foreach (IGeometry geom in geoms)
                {
                    SourceGeometry sg = new SourceGeometry(geom, domainInfoCenterLine.HasM, domainInfoCenterLine.HasZ, fzCenterLine,
                                                           tzCenterLine, domainInfoCalPoint.HasM, domainInfoCalPoint.HasZ,
                                                           fzCalPoint, tzCalPoint, domainInfoRedline.HasM, domainInfoRedline.HasZ,
                                                           fzRedline, tzRedline, sr1, sr2);
                    sourceGeometries.Add(sg);
                }
            }
            // When HasGaps reports gaps, OrderDirection is applied to the list; otherwise the
            // geometries stay in selection order.
            if (sourceGeometries.HasGaps())
            {
                sourceGeometries.OrderDirection();
            }

        }

        /// <summary>
        /// Try to open event table
        /// </summary>
        /// <param name="eventTableName">part of the esri object name used to open the event table</param>
        /// <returns>ITable opened or null if unable</returns>
        private ITable TryOpenEventTable(IName eventTableName)
        {
            // Returns null when Open throws, after logging the error, and also when the opened
            // object is not an ITable.
            ITable eventTable = null;
            try
            {
                // open the event table.
                eventTable = (eventTableName.Open() as ITable);
            }
            catch (Exception ex)
            {
                Logger.ErrorException(ex.Message, ex);
            }
            return eventTable;
        }

        #endregion
    }
}
