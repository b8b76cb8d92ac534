/*
 * Replaces routes in a linear referencing network with the polylines in a source feature class,
 * all inside one workspace edit session. The public LoadRoutes prepares and validates the source
 * and reads its distinct route records. It then marks which routes already exist in the network,
 * deletes the old network features, centerline sequences, calibration points and orphaned
 * centerlines for those route IDs, and inserts new ones. After that it asks the user for
 * calibration options, recalibrates, regenerates event shapes for the routes that already existed,
 * and writes the edit log. The list of NetworkFeature records built first is passed through every
 * step, and its IsNew flag is set during identification and read during event updates. Database
 * work is split into batches of at most 500 IDs per SQL IN clause, and the edit operation is saved
 * only when every step succeeds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Catalog;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.CatalogUI;
using ESRI.Solutions.AdvancedLRS.UI.Forms;
using ESRI.ArcGIS.GeoDatabaseUI;
using ESRI.ArcGIS.SystemUI;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.UI.Properties;
using ESRI.Solutions.AdvancedLRS.UI.Utils;
 
namespace ESRI.Solutions.AdvancedLRS.UI
{
    /// <summary>
    /// Relies on state it inherits: the source polyline class and its route name index, the cancel
    /// flag, the error message and the duplicate report builders. Each step returns false on
    /// failure or cancel and leaves any message in _errorMsg for the caller.
    /// </summary>
    public class UpdateRoutesController : BasicLoadRoutesController
    {      
        /// <summary>
        /// Largest number of IDs put in one IN clause, and the number of route ID groups collected
        /// before each bulk insert while loading. For example, 1201 route IDs give 1201 / 500 = 2
        /// full batches plus one more for the remaining 201, so 3 batches.
        /// </summary>
        private const int BATCH_SIZE = 500;

        /// <summary>
        /// Number of network features returned by the route ID queries in IdentifyNewRoutes.
        /// DeleteExistingRouteData later divides by it to report progress, and its delete queries
        /// use the same route ID filter.
        /// </summary>
        private int _existingNetworkFeatureCount;

        public UpdateRoutesController(Lrs lrs)
            : base(lrs)
        {
        }

        /// <summary>
        /// Runs the whole update in a fixed order: prepare and validate the source, read routes,
        /// identify existing routes, delete old data, insert new data, calibrate, update event
        /// shapes and log. Reading and identification happen before the edit session starts. Every
        /// later step runs inside a single edit operation that the finally block either stops or
        /// aborts. Returns false on any failure, cancel or dialog dismissal.
        /// </summary>
        public override bool LoadRoutes(Network network, string routeIdField, string fromDateField, string toDateField, string[,] extraColumnsMapping, bool allowOverlaps, bool checkMalformedRouteIds, UpdateProgressBarDelegate updateProgressBar, ResetProgressBarDelegate resetProgressBar)
        {
            // Cleared so that a message left over from an earlier run is not reported as this
            // run's error.
            _errorMsg = string.Empty;

            // Obtain reference to edit session
            var edit = new WorkspaceEditing(_lrs.FeatureWorkspace as IWorkspaceEdit2);

            // Set to true only after the last step succeeds. The finally block reads it to choose
            // between committing and aborting, so any early return or exception discards every
            // edit made in this call.
            var exitEditSuccessfully = false;

            try
            {
                resetProgressBar(Resources.PreparingDataToLoad, 0, 1);

                // The duplicate and mismatch reports are started fresh on each run.
                // IdentifyNewRoutes appends to the mismatched route name report.
                _duplicates1 = new StringBuilder();
                _duplicates2 = new StringBuilder();
                _duplicates3OneRouteIdManyRouteNames = new StringBuilder();
                _duplicates4OneRouteNameManyRouteIds = new StringBuilder();
                _duplicates5MismatchedRouteNames = new StringBuilder();

                var networkFC = DynamicFeatureClass.GetNetworkFeatureClass(_lrs, network, null);

                // Validation failures return before the source is changed and before editing
                // starts.
                if (!PreValidate(network, _srcPolylineFC, _lrs.CenterlineFeatureClass, networkFC, extraColumnsMapping, routeIdField, checkMalformedRouteIds))
                {
                    return false;
                }

                var srcFC = _srcPolylineFC;

                // Indexing, domain copying and field creation prepare the source feature class
                // before any field indices are looked up, so the lookups below see the final field
                // list.
                AddIndices(srcFC, routeIdField);

                CopyDomains(srcFC, extraColumnsMapping);

                AddFields(srcFC, networkFC, extraColumnsMapping);

                if (!SetupExtraFieldIndices(network, srcFC, networkFC, extraColumnsMapping))
                {
                    return false;
                }

                if (!SetupSourceRouteIdFieldIndices(network, srcFC, extraColumnsMapping, routeIdField))
                {
                    return false;
                }

                CopySubtypes(srcFC, extraColumnsMapping, fromDateField, toDateField, networkFC, network);

                int srcRouteIdIndex = srcFC.FindField(routeIdField);
                // An index of -1 means the source has no date field. GetAllRoutes and the load
                // step then leave the dates null.
                int srcFromDateIndex = string.IsNullOrEmpty(fromDateField) ? -1 : srcFC.FindField(fromDateField);
                int srcToDateIndex = string.IsNullOrEmpty(toDateField) ? -1 : srcFC.FindField(toDateField);
                int networkRouteIdIndex = networkFC.FindField(network.PersistedFeatureClassRouteIdFieldName);
                // -1 when the network has no route name, which turns off route name reconciliation
                // in IdentifyNewRoutes.
                int networkRouteNameIndex = network.SupportsRouteName ? networkFC.FindField(network.RouteNameFieldName) : -1;
                int networkFromDateIndex = networkFC.FindField(network.FromDateFieldName);
                int networkToDateIndex = networkFC.FindField(network.ToDateFieldName);

                var routeIdFields = LrsRouteUtils.GetRouteIdFields(_lrs, network);

                int centerlineShapeIndex = _lrs.CenterlineFeatureClass.FindField(_lrs.CenterlineFeatureClass.ShapeFieldName);
                // Whether the centerline geometry stores Z values. ReadCenterline receives this
                // when it builds each centerline from a source shape.
                var centerlineHasZ = _lrs.CenterlineFeatureClass.Fields.get_Field(centerlineShapeIndex).GeometryDef.HasZ;
       
                CenterlineRepository centerlineRepository = new CenterlineRepository(_lrs, false);
                CenterlineSequenceRepository centerlineSeqRepository = new CenterlineSequenceRepository(_lrs, true);

                List<NetworkFeature> srcAllRoutes;
                
                // Produces the shared route list: one entry per distinct route ID and date pair,
                // each starting with IsNew set to true.
                if (!GetAllRoutes(srcFC, srcRouteIdIndex, _srcRouteNameIndex, srcFromDateIndex, srcToDateIndex, updateProgressBar, resetProgressBar, out srcAllRoutes))
                {
                    return false;
                }

                // Sets IsNew to false on the routes that already exist in the network and fills in
                // or checks their route names.
                if (!IdentifyNewRoutes(srcAllRoutes, networkFC, network.PersistedFeatureClassRouteIdFieldName, networkRouteIdIndex, networkRouteNameIndex, networkFromDateIndex, networkToDateIndex, updateProgressBar, resetProgressBar))
                {
                    return false;
                }

                // Editing starts only now, after the read-only steps, and without undo/redo for
                // this bulk load.
                edit.StartEditing(withUndoRedo: false);
                edit.StartEditOperation();

                // Delete existing routes' features from the network feature class and their information from the centerline and centerline sequence table
                if (!DeleteExistingRouteData(srcAllRoutes, srcFC, networkFC, centerlineSeqRepository, network, network.PersistedFeatureClassRouteIdFieldName, 
                    routeIdField, updateProgressBar, resetProgressBar))
                {
                    return false;
                }

                if (!LoadRoutes(srcFC, networkFC, centerlineRepository, centerlineSeqRepository, routeIdFields, network, srcAllRoutes, routeIdField, srcRouteIdIndex,
                    srcFromDateIndex, srcToDateIndex, networkRouteIdIndex, networkRouteNameIndex, networkFromDateIndex, networkToDateIndex, 
                    allowOverlaps, centerlineHasZ, updateProgressBar, resetProgressBar))
                {
                    return false;
                }

                // The calibration dialog is owned by the process main window and is shown while
                // the edit operation is still open. Choosing anything but OK returns false, which
                // rolls back the deletes and inserts already made.
                var parentHandle = new Win32WindowWrapper(Process.GetCurrentProcess().MainWindowHandle);

                var calibrationOptionsForm = new CalibrationOptionsForm(srcFC.Fields);

                var result = calibrationOptionsForm.ShowDialog(parentHandle);
                if (result != DialogResult.OK)
                {
                    return false;
                }

                if (!CalibrateRoutes(srcAllRoutes, srcFC, network, routeIdField, fromDateField, toDateField, calibrationOptionsForm.CalculationMethod, calibrationOptionsForm.SourceUom,
                    calibrationOptionsForm.CalibrationDirection, calibrationOptionsForm.GapCalibrationType, calibrationOptionsForm.GapIncrement, calibrationOptionsForm.FromMeasureField, calibrationOptionsForm.ToMeasureField))
                {
                    return false;
                }

                if (!UpdateEventShapes(srcAllRoutes, network))
                {
                    return false;
                }

                // Collects the distinct, non-empty route IDs of every loaded route, both new and
                // existing, for the edit log entry.
                var associatedRouteIds = srcAllRoutes.Select(r => r.RouteId.ToNullableString()).ToList();
                associatedRouteIds = associatedRouteIds.Where(r => !string.IsNullOrEmpty(r)).Distinct().ToList();

                WriteToEditLog(_lrs, network, associatedRouteIds);

                exitEditSuccessfully = true;

                return true;
            }
            catch (Exception ex)
            {
                Logger.InfoException("LoadRoutes() failed: " + ex.Message, ex);
                _errorMsg = string.Format(Resources.LoadRoutesError, ex.Message);

                return false;
            }
            finally
            {
                // Before committing or aborting, the progress text is updated and pending window
                // messages are pumped so the new text is drawn.
                if (exitEditSuccessfully)
                {
                    updateProgressBar(Resources.FinalizingTransaction);
                    Application.DoEvents();
                    edit.StopEditOperation();
                }
                else
                {
                    updateProgressBar(Resources.AbortingEditOperation);
                    Application.DoEvents();
                    edit.AbortEditOperation();
                }

                // Edits are saved only on success. Otherwise the session ends and the changes are
                // discarded.
                edit.StopEditing(saveEdits: exitEditSuccessfully);
            }
        }

        /// <summary>
        /// Scans every source feature and builds one NetworkFeature per route ID, route name and
        /// date combination, skipping features with an empty route ID. Duplicates by route ID and
        /// dates are then collapsed. Returns false on cancel, on a read error, or when no route
        /// with an ID is found.
        /// </summary>
        private bool GetAllRoutes(IFeatureClass polylineFC, int srcRouteIdIndex, int srcRouteNameIndex, int srcFromDateIndex, int srcToDateIndex, 
            UpdateProgressBarDelegate updateProgressBar, ResetProgressBarDelegate resetProgressBar, out List<NetworkFeature> routes)
        {
            DateTime startTime = DateTime.Now;

            var polylineFCFeatureCount = polylineFC.FeatureCount(null);

            int i = 0;

            // The feature count is only a capacity hint. The list can end up shorter because empty
            // route IDs and duplicates are removed.
            routes = new List<NetworkFeature>(polylineFCFeatureCount);

            resetProgressBar(null, 0, polylineFCFeatureCount);

            using (var comReleaser = new ComReleaser())
            {
                IFeatureCursor cursor = null;
                try
                {
                    // A recycling cursor is enough because only values are copied out of each
                    // feature and no feature is kept.
                    cursor = polylineFC.Search(null, true);
                    comReleaser.ManageLifetime(cursor);
                    
                    IFeature feat;                  

                    while ((feat = cursor.NextFeature()) != null)
                    {
                        i++;

                        // _canceled is checked once per feature, so a cancel takes effect before
                        // the next feature is read.
                        if (_canceled)
                        {
                            return false;
                        }
                        
                        var routeId = feat.Value[srcRouteIdIndex].ToNullableString();
                        var routeName = srcRouteNameIndex > -1 ? feat.Value[srcRouteNameIndex].ToNullableString() : null;
                        var fromDate = srcFromDateIndex > -1 ? feat.Value[srcFromDateIndex].ToNullableDateTime() : null;
                        var toDate = srcToDateIndex > -1 ? feat.Value[srcToDateIndex].ToNullableDateTime() : null;

                        if (!string.IsNullOrEmpty(routeId))
                        {
                            var route = new NetworkFeature()
                            {
                                RouteId = routeId,
                                RouteName = routeName,
                                FromDate = fromDate,
                                ToDate = toDate,
                                IsNew = true
                            };

                            routes.Add(route);
                        }

                        // Progress is based on features read, not routes kept. For example, 250 of
                        // 1000 features gives (250 / 1000) * 100 = 25.
                        var percent = (int)(((float)i / (float)polylineFCFeatureCount) * 100f);
                        updateProgressBar(string.Format(Resources.PreprocessingCountAndPercent, i, polylineFCFeatureCount, percent));

                        // Window messages are pumped only when the count of collected routes is a
                        // multiple of 100. Features without a route ID do not change that count.
                        if (routes.Count % 100 == 0)
                        {
                            Application.DoEvents();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.InfoException("GetAllRoutes() failed: " + ex.Message, ex);
                    _errorMsg = ex.Message;
                    return false;
                }
            }

            //Filter out duplicate routes
            routes = routes.GroupBy(r => new { r.RouteId, r.FromDate, r.ToDate }).Select(r => r.First()).ToList();

            Logger.Debug("GetAllRoutes(): execution time: " + FormatTimeElapsed(startTime));

            // An empty result is treated as a failure, so nothing is deleted from the network when
            // the source has no usable route IDs.
            if (routes.IsEmpty())
            {
                _errorMsg = Resources.LoadingRoutesFailed;

                return false;
            }

            return true;
        }

        /// <summary>
        /// Queries the network feature class in batches of 500 route IDs. Each returned feature is
        /// matched to the first source route in that batch with the same ID and an overlapping date
        /// range, and that route is marked as existing. Where the network has route names, it fills
        /// in an empty source name or records a name that differs. The number of network features
        /// seen is kept for delete progress.
        /// </summary>
        private bool IdentifyNewRoutes(List<NetworkFeature> routes, IFeatureClass networkFC, string networkRouteIdField, int networkRouteIdIndex, 
            int networkRouteNameIndex, int networkFromDateIndex, int networkToDateIndex, UpdateProgressBarDelegate updateProgressBar, ResetProgressBarDelegate resetProgressBar)
        {
            DateTime startTime = DateTime.Now;

            resetProgressBar(null, 0, routes.Count);

            using (var comReleaser = new ComReleaser())
            {
                // String route ID fields need quoted values in the IN clause, while numeric fields
                // must not be quoted.
                bool routeIdFieldIsString = networkFC.Fields.IsStringFieldType(networkRouteIdField);

                int i = 0;
  
                var numIterations = routes.Count / BATCH_SIZE;

                if (routes.Count % BATCH_SIZE != 0)
                {
                    numIterations++;
                }

                for (int currIter = 0; currIter < numIterations; currIter++)
                {
                    // The filter covers the same slice of routes that is copied into batchedRoutes
                    // below, so each returned feature can only match a route from this batch.
                    var queryFilterNetwork = BuildRouteIdQueryFilter(routes, networkRouteIdField, routeIdFieldIsString, BATCH_SIZE, currIter);
                    comReleaser.ManageLifetime(queryFilterNetwork);

                    var batchedRoutes = new List<NetworkFeature>();

                    // For example, with currIter 1 this copies indices 500 through 999, or fewer
                    // when the list ends sooner.
                    for (var j = currIter * BATCH_SIZE; j < routes.Count && j < (currIter + 1) * BATCH_SIZE; j++)
                    {
                        batchedRoutes.Add(routes[j]);
                    }

                    var networkCursor = networkFC.Search(queryFilterNetwork, true);
                    comReleaser.ManageLifetime(networkCursor);

                    IFeature networkFeature;

                    while ((networkFeature = networkCursor.NextFeature()) != null)
                    {
                        i++;

                        if (_canceled)
                        {
                            return false;
                        }

                        var routeId = networkFeature.Value[networkRouteIdIndex].ToNullableString();
                        var routeName = networkRouteNameIndex > -1 ? networkFeature.Value[networkRouteNameIndex].ToNullableString() : null;
                        var fromDate = networkFeature.Value[networkFromDateIndex].ToNullableDateTime();
                        var toDate = networkFeature.Value[networkToDateIndex].ToNullableDateTime();

                        // Find returns only the first matching route. Another source entry with
                        // the same ID and an overlapping range keeps IsNew true unless a different
                        // network feature matches it first.
                        var route = batchedRoutes.Find(r => r.RouteId.ToString().Equals(routeId) && GenericUtils.TimeSpansOverlap(r.FromDate.ToNullableDateTime(), r.ToDate.ToNullableDateTime(), fromDate, toDate));

                        if (route != null)
                        {
                            route.IsNew = false;
                       
                            if (networkRouteNameIndex > -1)
                            {
                                // A source route with no name takes the network's name. A
                                // differing name is added to the mismatch report with a header
                                // before the first entry, and the source name is kept.
                                if (string.IsNullOrEmpty(route.RouteName))
                                {
                                    route.RouteName = routeName;
                                }
                                else if (routeName != route.RouteName)
                                {
                                    if (_duplicates5MismatchedRouteNames.Length == 0)
                                    {
                                        _duplicates5MismatchedRouteNames.AppendLine("Not all existing Route Name GUIDs match the Route Name GUIDs in your source polyline feature class.  A list of offending RouteID/RouteNames are available below." + Environment.NewLine);
                                    }

                                    _duplicates5MismatchedRouteNames.AppendLine(routeId.Enquote(quote: true) + "\t" +
                                        route.RouteName.Enquote(quote: true));
                                }
                            }
                        }

                        // Capped at 100 because one route ID can match several network features,
                        // so i can exceed routes.Count.
                        var percent = (int)(((float)i / (float)routes.Count) * 100f);
                        updateProgressBar(string.Format(Resources.IdentifyingNewRoutesPercent, percent <= 100 ? percent : 100));

                        if (i % 100 == 0)
                        {
                            Application.DoEvents();
                        }
                    }

                    // Released at the end of each batch so that only one network cursor is open at
                    // a time instead of one per batch until the releaser is disposed.
                    networkCursor.ReleaseComObject();
                }

                // i counts every network feature returned across all batches, matched or not.
                _existingNetworkFeatureCount = i;
            }

            Logger.Debug("IdentifyNewRoutes(): execution time: " + FormatTimeElapsed(startTime));

            return true;
        }

        /// <summary>
        /// For each batch of 500 route IDs, deletes the matching network features, then this
        /// network's centerline sequence rows and calibration points for those IDs. It then deletes
        /// the centerlines that no centerline sequence references any more. All routes in the list
        /// are targeted, not only the ones marked as existing. Returns false only on cancel.
        /// </summary>
        private bool DeleteExistingRouteData(List<NetworkFeature> routes, IFeatureClass polylineFC, IFeatureClass networkFC, CenterlineSequenceRepository csr,
            Network network, string networkRouteIdField, string srcRouteIdField, UpdateProgressBarDelegate updateProgressBar, ResetProgressBarDelegate resetProgressBar)
        {
            DateTime startTime = DateTime.Now;

            resetProgressBar(null, 0, _existingNetworkFeatureCount);

            using (var comReleaser = new ComReleaser())
            {
                bool srcRouteIdIsString = polylineFC.Fields.IsStringFieldType(srcRouteIdField);

                string csRouteIdField = _lrs.FieldNames.CenterlineSequence.RouteId;
                
                bool csRouteIdIsString = _lrs.CenterlineSequenceTable.Fields.IsStringFieldType(csRouteIdField);
                string networkIdField = _lrs.FieldNames.CenterlineSequence.NetworkId;

                string cpRouteIdField = _lrs.FieldNames.CalibrationPoint.RouteId;
                bool cpRouteIdIsString = _lrs.CalibrationPointFeatureClass.Fields.IsStringFieldType(cpRouteIdField);

                string cpNetworkIdField = _lrs.FieldNames.CalibrationPoint.NetworkId;

                bool networkRouteIdIsString = networkFC.Fields.IsStringFieldType(networkRouteIdField);
                
                int i = 0;
                
                var numIterations = routes.Count / BATCH_SIZE;

                if (routes.Count % BATCH_SIZE != 0)
                {
                    numIterations++;
                }

                for (int currIter = 0; currIter < numIterations; currIter++)
                {
                    // This source-side filter is built and tracked for release, but none of the
                    // deletes below use it.
                    var queryFilterFC = BuildRouteIdQueryFilter(routes, srcRouteIdField, srcRouteIdIsString, BATCH_SIZE, currIter);
                    comReleaser.ManageLifetime(queryFilterFC);

                    var queryFilterNetworkFeatureClass = BuildRouteIdQueryFilter(routes, networkRouteIdField, networkRouteIdIsString, BATCH_SIZE, currIter);
                    // Only the object ID is fetched, since the features are just deleted.
                    queryFilterNetworkFeatureClass.SubFields = networkFC.OIDFieldName;
                    comReleaser.ManageLifetime(queryFilterNetworkFeatureClass);

                    var queryFilterCenterlineSequence = BuildRouteIdQueryFilter(routes, csRouteIdField, csRouteIdIsString, BATCH_SIZE, currIter);
                    // Adds a network ID condition, for example "<network id field>=3 AND <route id
                    // field> IN ('A','B')", so sequence rows with the same route IDs in other
                    // networks are not touched.
                    queryFilterCenterlineSequence.WhereClause = networkIdField + "=" + network.NetworkId + " AND " + queryFilterCenterlineSequence.WhereClause;
                    queryFilterCenterlineSequence.SubFields = _lrs.CenterlineSequenceTable.OIDFieldName;
                    comReleaser.ManageLifetime(queryFilterCenterlineSequence);

                    var queryFilterCalibrationPoint = BuildRouteIdQueryFilter(routes, cpRouteIdField, cpRouteIdIsString, BATCH_SIZE, currIter);
                    // The calibration point delete is limited to this network in the same way.
                    queryFilterCalibrationPoint.WhereClause = cpNetworkIdField + "=" + network.NetworkId + " AND " + queryFilterCalibrationPoint.WhereClause;
                    queryFilterCalibrationPoint.SubFields = _lrs.CalibrationPointFeatureClass.OIDFieldName;
                    comReleaser.ManageLifetime(queryFilterCalibrationPoint);

                    // A non-recycling cursor is used because each returned feature is deleted
                    // through its own object.
                    var networkCursor = networkFC.Search(queryFilterNetworkFeatureClass, false);
                    comReleaser.ManageLifetime(networkCursor);

                    IFeature networkFeature;

                    while ((networkFeature = networkCursor.NextFeature()) != null)
                    {
                        i++;
   
                        if (_canceled)
                        {
                            return false;
                        }

                        networkFeature.Delete();

                        // Uses the count from IdentifyNewRoutes as the total, capped at 100
                        // percent.
                        var percent = (int)(((double)i / (double)_existingNetworkFeatureCount) * 100d);
                        updateProgressBar(string.Format(Resources.DeletingRoutesPercent, percent <= 100 ? percent : 100));

                        if (i % 100 == 0)
                        {
                            Application.DoEvents();
                        }
                    }

                    // The roadway GUIDs must be read before the sequence rows are deleted on the
                    // next line, because after that those rows can no longer lead to their
                    // centerlines.
                    var clGuids = csr.GetMultipleAsList(queryFilterCenterlineSequence, false, null, 100).Where(cs => cs.RoadwayId.HasValue).Select(cs => cs.RoadwayId.Value).ToList();

                    DeleteRows(_lrs.CenterlineSequenceTable, queryFilterCenterlineSequence);

                    DeleteRows(_lrs.CalibrationPointFeatureClass as ITable, queryFilterCalibrationPoint);

                    // Runs after the sequence deletes, so a centerline still referenced by a
                    // sequence of another route or network survives and only orphans are removed.
                    DeleteCenterlines(csr, clGuids);

                    networkCursor.ReleaseComObject();
                }
            }

            Logger.Debug("DeleteExistingRouteData(): execution time: " + FormatTimeElapsed(startTime));

            return true;
        }

        /// <summary>
        /// Reads source features ordered by route ID, so all polylines of a route arrive together.
        /// For each accepted feature it builds a centerline, a centerline sequence and a network
        /// feature in memory. These are written in bulk each time 500 route ID groups have been
        /// collected, and once more at the end. A disallowed overlap within a route stops the load
        /// and returns false; batches already written are rolled back by the caller's abort.
        /// </summary>
        private bool LoadRoutes(IFeatureClass polylineFC, IFeatureClass networkFC, CenterlineRepository cr, CenterlineSequenceRepository csr, IEnumerable<IField> routeIdFields,
            Network network, List<NetworkFeature> srcAllRoutes, string srcRouteIdField, int srcRouteIdIndex, int srcFromDateIndex, int srcToDateIndex, int networkRouteIdIndex,
            int networkRouteNameIndex, int networkFromDateIndex, int networkToDateIndex, bool allowOverlaps, bool centerlineHasZ, UpdateProgressBarDelegate updateProgressBar, 
            ResetProgressBarDelegate resetProgressBar)
        {
            DateTime startTime = DateTime.Now;

            var polylineFCFeatureCount = polylineFC.FeatureCount(null);

            resetProgressBar(null, 0, polylineFCFeatureCount);

            using (var comReleaser = new ComReleaser())
            {
                // A buffered insert cursor collects rows in memory. The Flush call after the loop
                // is needed to write whatever is still buffered.
                IFeatureCursor networkInsertCursor = networkFC.Insert(true);
                comReleaser.ManageLifetime(networkInsertCursor);

                // One buffer is reused for every network feature insert instead of creating a new
                // one per row.
                IFeatureBuffer pFeatBuf = networkFC.CreateFeatureBuffer();
                comReleaser.ManageLifetime(pFeatBuf);
                
                int i = 0;

                var clsToCreate = new List<Centerline>();
                var centerlineSequences = new List<CenterlineSequence>();
                var networkFeatures = new List<NetworkFeature>();
                var networkRoutes = new List<NetworkFeature>();

                var polylineFCQueryFilter = new QueryFilterClass();
                // Ordering by route ID is what makes the prevRouteId comparison group a route's
                // polylines. Without it, a route would be split into several groups and its
                // overlaps would not be checked together.
                polylineFCQueryFilter.AddOrderByClause(polylineFC, srcRouteIdField);
                comReleaser.ManageLifetime(polylineFCQueryFilter);

                var polylineFCCursor = polylineFC.Search(polylineFCQueryFilter, true);
                comReleaser.ManageLifetime(polylineFCCursor);

                IFeature feat;

                string prevRouteId = null;
                var prevRouteIdCenterlineSeqs = new List<CenterlineSequence>();
                // Counts route ID changes, starting at -1 so the first change gives 0. It reaches
                // 500 when the 501st route's first feature is read, at which point the lists hold
                // exactly 500 routes. It is then reset to 0, so the next flush happens at the
                // 1001st route.
                int numFeatsBeforeBatchInsert = -1;

                bool overlaps = false;

                while ((feat = polylineFCCursor.NextFeature()) != null)
                {
                    i++;

                    if (_canceled)
                    {
                        return false;
                    }

                    var route = ReadNetworkRoute(feat, routeIdFields, network, srcFromDateIndex, srcToDateIndex);

                    var routeId = network.GetRouteId(route);

                    // When the route ID changes, the previous route's sequences move to the
                    // pending insert list, and the overlap check starts over with the new route.
                    if (prevRouteId != routeId)
                    {
                        centerlineSequences.AddRange(prevRouteIdCenterlineSeqs);
                        prevRouteIdCenterlineSeqs.Clear();

                        prevRouteId = routeId;
                        ++numFeatsBeforeBatchInsert;
                        if (numFeatsBeforeBatchInsert >= BATCH_SIZE)
                        {
                            numFeatsBeforeBatchInsert = 0;

                            if (!overlaps)
                            {
                                InsertRecords(cr, csr, clsToCreate, centerlineSequences);
                                InsertNetworkFeatures(network, networkInsertCursor, pFeatBuf, networkRoutes, srcAllRoutes, srcFromDateIndex,
                                    srcToDateIndex, networkRouteIdIndex, networkRouteNameIndex, networkFromDateIndex, networkToDateIndex);
                            }

                            // The per-batch network feature list is cleared after each flush.
                            // networkFeatures keeps growing across batches because the route name
                            // check uses it.
                            networkRoutes.Clear();

                            ProcessApplicationEvents();
                        }
                    }
                    else
                    {
                        //If the polyline overlaps with any of the centerline sequences created so far for the same routeId, it is a geometry error - stop routing
                        if (IsOverlap(network, feat, route, prevRouteIdCenterlineSeqs, allowOverlaps, out overlaps))
                        {
                            if (overlaps)
                            {
                                break;
                            }

                            continue;
                        }
                    }                    
                                        
                    // Features that IsRouteIdRouteNameMismatch rejects, judged against the
                    // features accepted so far, are left out of every output list.
                    if (!IsRouteIdRouteNameMismatch(network, networkFeatures, feat, srcRouteIdIndex, _srcRouteNameIndex))
                    {
                        //Create the centerline object and add it to a temp array
                        var cl = ReadCenterline(feat.Shape, centerlineHasZ);

                        clsToCreate.Add(cl);               

                        //Create the centerline sequence object (but do not add the RoadwayId until the centerline is inserted into the feature class and the RoadwayId becomes assigned)
                        //and add it to the temp array                                            
                        var cs = ReadCenterlineSequence(route, cl, network.NetworkId, routeId);

                        prevRouteIdCenterlineSeqs.Add(cs);

                        //This is done to make a later call to InsertNetworkFeatures() only require 1 (vs many) database connection(s)
                        var networkFeature = ReadNetworkFeature(feat, srcRouteIdIndex, srcFromDateIndex, srcToDateIndex);
                        // networkRoutes holds only the current batch for InsertNetworkFeatures.
                        // networkFeatures is filled only for networks with route names, for the
                        // mismatch check.
                        networkRoutes.Add(networkFeature);
                        if (network.SupportsRouteName)
                        {
                            networkFeatures.Add(networkFeature);
                        }  

                        var percent = (int)(((float)i / (float)polylineFCFeatureCount) * 100f);
                        updateProgressBar(string.Format(Resources.LoadingRoutesCountAndPercent, i, polylineFCFeatureCount, percent));

                        if (i % 100 == 0)
                        {
                            ProcessApplicationEvents();
                        }
                    }
                }

                // A disallowed overlap returns before the final insert and flush, so the last
                // partial batch is never written.
                if (overlaps)
                {
                    return false;
                }

                // The last route's sequences are still held separately because no route ID change
                // followed them, so they are added here before the final insert.
                centerlineSequences.AddRange(prevRouteIdCenterlineSeqs);

                //Insert the remaining records
                InsertRecords(cr, csr, clsToCreate, centerlineSequences);
                InsertNetworkFeatures(network, networkInsertCursor, pFeatBuf, networkRoutes, srcAllRoutes, srcFromDateIndex,
                                    srcToDateIndex, networkRouteIdIndex, networkRouteNameIndex, networkFromDateIndex, networkToDateIndex);

                ProcessApplicationEvents();
                polylineFCCursor.ReleaseComObject();

                networkInsertCursor.Flush();

                ProcessApplicationEvents();
            }

            Logger.Debug("LoadRoutes(): execution time: " + FormatTimeElapsed(startTime));

            return true;
        }

        /// <summary>
        /// Recalibrates every distinct source route ID through CalibrationPointUpdater, updating
        /// all existing calibration points with the options chosen in the dialog. It shows a
        /// progress dialog and busy cursor and hides or resets both in finally. Returns false on
        /// cancel, on a failed update (the last GP message becomes the error) or on an exception.
        /// </summary>
        private bool CalibrateRoutes(List<NetworkFeature> srcRoutes, IFeatureClass polylineFC, Network network, string routeIdField, string fromDateField, string toDateField,
            EnumCalibrationPointMeasureCalculationMethod calculationMethod, ESRI.ArcGIS.esriSystem.esriUnits sourceUom, EnumCalibrationDirection calibrationDirection,
            GapCalibrationType gapCalibrationType, double gapIncrement, string fromMeasureField, string toMeasureField)
        {
            IMouseCursor mouseCursor = new MouseCursor();
            mouseCursor.SetCursor(2);

            ProgressDialogObjects progressDialogObjects = null;

            try
            {
                DateTime startTime = DateTime.Now;

                var routes = srcRoutes.Select(r => r.RouteId.ToString()).Distinct().ToList();

                // If only one date field is given, both are cleared, so the updater receives
                // either both or neither.
                if (string.IsNullOrEmpty(fromDateField) || string.IsNullOrEmpty(toDateField))
                {
                    fromDateField = string.Empty;
                    toDateField = string.Empty;
                }

                //Get XY tolerance
                double xyTol = 5;
                // Uses the calibration point feature class's XY tolerance when valid, otherwise 5.
                // The M tolerance below comes from the source feature class, defaulting to
                // 0.000001.
                var posTol = _lrs.CalibrationPointFeatureClass.GetSpatialReference() as ISpatialReferenceTolerance;

                if (posTol != null && posTol.XYToleranceValid == esriSRToleranceEnum.esriSRToleranceOK)
                {
                    xyTol = posTol.XYTolerance;
                }

                //Get M tolerance
                double mTol = .000001;
                posTol = polylineFC.GetSpatialReference() as ISpatialReferenceTolerance;

                if (posTol != null && posTol.MToleranceValid == esriSRToleranceEnum.esriSRToleranceOK)
                {
                    mTol = posTol.MTolerance;
                }

                progressDialogObjects = new ProgressDialogObjects(Resources.CalibratingRoutes, "", -1, true, HelperMethods.GetOwnerWindowHandle(), 
                    esriProgressAnimationTypes.esriProgressGlobe);

                progressDialogObjects.StepProgressor.MinRange = 0;
                // The progress range is one step per distinct route ID.
                progressDialogObjects.StepProgressor.MaxRange = routes.Count;
                progressDialogObjects.StepProgressor.Message = Resources.GenerateCalibrationPoints;
                progressDialogObjects.StepProgressor.StepValue = 1;

                var messages = new GPMessagesClass();
                var CPupdater = new CalibrationPointUpdater(_lrs, xyTol, mTol, progressDialogObjects.TrackCancel, progressDialogObjects.StepProgressor, messages);

                bool calibrated = CPupdater.UpdateCalibrationPoints(calculationMethod, EnumCalibrationPointUpdateMethod.UPDATE_ALL_EXISTING_CALIBRATION_POINTS, polylineFC, network, routeIdField, 
                    fromDateField, toDateField, fromMeasureField, toMeasureField, routes, null, sourceUom, null, calibrationDirection, gapCalibrationType, gapIncrement, network.MeasuresDisplayPrecision);

                Logger.Debug("CalibrateRoutes(): execution time: " + FormatTimeElapsed(startTime));

                // Cancel is checked after the update finishes and takes precedence over its
                // result.
                if (progressDialogObjects.TrackCancel != null && !progressDialogObjects.TrackCancel.Continue())
                {
                   _canceled = true;
                   return false;
                }

                if (!calibrated)
                {
                    // The error text uses the description of the last GP message, or an empty
                    // description when the updater logged none.
                    _errorMsg = string.Format(Resources.LoadRoutesError, messages.Count > 0 ? messages.GetMessage(messages.Count - 1).Description : string.Empty);
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                Logger.InfoException("CalibrateRoutes() failed: " + ex.Message, ex);
                _errorMsg = string.Format(Resources.LoadRoutesError, ex.Message);

                return false;
            }
            finally
            {
                if (progressDialogObjects != null && progressDialogObjects.ProgressDialog != null)
                {
                    progressDialogObjects.ProgressDialog.HideDialog();
                }

                mouseCursor.SetCursor(0);
            }
        }
                
        /// <summary>
        /// Regenerates stored event shapes on the routes that already existed (IsNew false), one
        /// featurized event table at a time. Cancel is checked before each table, and
        /// non-featurized tables and tables with no affected events are skipped. An
        /// OperationCanceledException counts as a cancel.
        /// </summary>
        private bool UpdateEventShapes(List<NetworkFeature> srcRoutes, Network network)
        {
            IMouseCursor mouseCursor = new MouseCursor();
            mouseCursor.SetCursor(2);

            // Initialize progress bar
            ProgressDialogObjects progressDialogObjects = null;

            try
            {
                DateTime startTime = DateTime.Now;

                // Networks without event tables succeed immediately, without showing a dialog.
                if (network.EventTables.Count == 0)
                {
                    return true;
                }

                progressDialogObjects = new ProgressDialogObjects(Resources.ApplyingEdits, "", network.EventTables.Count, true, HelperMethods.GetOwnerWindowHandle(),
                    esriProgressAnimationTypes.esriProgressGlobe);

                progressDialogObjects.StepProgressor.MinRange = 0;
                progressDialogObjects.StepProgressor.MaxRange = network.EventTables.Count;
                progressDialogObjects.StepProgressor.Message = Resources.UpdatingEventShapes;
                progressDialogObjects.StepProgressor.StepValue = 1;

                // Newly added routes are left out of the event selection, so events are searched
                // only on route IDs that matched existing network features.
                var routes = srcRoutes.Where(r => !r.IsNew).Select(r => r.RouteId.ToString()).Distinct().ToList();
             
                var eventTableCount = 0;

                bool success = true;

                foreach (var eventTable in network.EventTables)
                {
                    eventTableCount++;
                    progressDialogObjects.ProgressDialog.Title = string.Format(Resources.ProcessingValueOfTotalEventTables, eventTable.Name, eventTableCount, network.EventTables.Count);

                    // A cancel stops at a table boundary. The method then returns false, which
                    // makes the caller abort all edits.
                    if (!progressDialogObjects.TrackCancel.Continue())
                    {
                        _canceled = true;
                        success = false;
                        break;
                    }

                    if (!eventTable.IsFeaturized)
                    {
                        continue;
                    }

                    var selectionSet = SelectAffectedEvents(eventTable, network, routes);

                    if (selectionSet == null || selectionSet.Count == 0)
                    {
                        continue;
                    }

                    EventPersistenceManager epm = new EventPersistenceManager(_lrs, network, eventTable);

                    // Only the selected object IDs are regenerated, not the whole event table.
                    epm.RegenerateEventShapes(null, progressDialogObjects, selectionSet);  
                }

                Logger.Debug("UpdateEventShapes(): execution time: " + FormatTimeElapsed(startTime));

                return success;
            }
            catch (OperationCanceledException)
            {
                Logger.Info("UpdateEventShapes(): OperationCanceledException occurred");
                _canceled = true;

                return false;
            }
            catch (Exception ex)
            {
                Logger.InfoException("UpdateEventShapes() failed: " + ex.Message, ex);
                _errorMsg = string.Format(AdvancedLRS.UI.Properties.Resources.LoadRoutesError, ex.Message);

                return false;
            }
            finally
            {
                if (progressDialogObjects != null && progressDialogObjects.ProgressDialog != null)
                {
                    progressDialogObjects.ProgressDialog.HideDialog();
                }
                    
                mouseCursor.SetCursor(0);
            }
        }

        /// <summary>
        /// Builds an empty ID-set selection on the network's event feature class. It then adds the
        /// object ID of every event whose route ID is in the list, querying 500 IDs at a time.
        /// Returns the selection, which stays empty when no event matches.
        /// </summary>
        private ISelectionSet2 SelectAffectedEvents(EventTable eventTable, Network network, List<string> routeIds)
        {
            var eventFC = DynamicFeatureClass.GetEventFeatureClass(_lrs, network, eventTable, eventTable.Name);
            var routeIdIsString = eventFC.Fields.IsStringFieldType(eventTable.RouteIdFieldName);

            var selectionSet = eventFC.Select(null, esriSelectionType.esriSelectionTypeIDSet,
                esriSelectionOption.esriSelectionOptionEmpty, null);

            using (var comReleaser = new ComReleaser())
            {
                var numIterations = routeIds.Count / BATCH_SIZE;

                if (routeIds.Count % BATCH_SIZE != 0)
                {
                    numIterations++;
                }

                for (var currIter = 0; currIter < numIterations; currIter++)
                {
                    IQueryFilter qf = new QueryFilterClass();
                    qf.WhereClause = "";
                    comReleaser.ManageLifetime(qf);

                    for (var j = currIter * BATCH_SIZE; j < routeIds.Count && j < (currIter + 1) * BATCH_SIZE; j++)
                    {
                        // The list is wrapped when the last ID overall or the last ID of the batch
                        // is reached. For example, with string IDs A, B, C the clause grows as
                        // "'A'," then "'A','B',", and ends as "<route id field> IN ('A','B','C')".
                        if ((j == routeIds.Count - 1) || (j == (currIter + 1) * BATCH_SIZE - 1))
                        {
                            qf.WhereClause = eventTable.RouteIdFieldName + " IN (" + qf.WhereClause + routeIds[j].EscapeSingleQuotes().Enquote(routeIdIsString) + ")";
                        }
                        else
                        {
                            qf.WhereClause += routeIds[j].EscapeSingleQuotes().Enquote(routeIdIsString) + ",";
                        }
                    }

                    // A non-recycling cursor. Only each feature's OID is read before it is added
                    // to the selection.
                    var cursor = eventFC.Search(qf, false);
                    comReleaser.ManageLifetime(cursor);

                    IFeature feat;

                    while ((feat = cursor.NextFeature()) != null)
                    {
                        selectionSet.Add(feat.OID);
                    }

                    cursor.ReleaseComObject();
                }
            }

            return selectionSet as ISelectionSet2;
        }
        
        /// <summary>
        /// Takes the roadway GUIDs of deleted sequences and removes only the centerlines that no
        /// remaining centerline sequence still references. An empty list does nothing.
        /// </summary>
        private void DeleteCenterlines(CenterlineSequenceRepository csr, List<Guid> clGuids)
        {
            //0. Scan through all centerline guids, find all CenterlineSequences for each GUID, collect these into a List<CenterlineSequence>
            //   Now scan through the clGuids list, if for a given clGuid, the CenterlineSequence List does not contain it, then Delete the corresponding row from the centerline feature class
            var clSeqs = new List<CenterlineSequence>();

            var numIterations = clGuids.Count / BATCH_SIZE;

            if (clGuids.Count % BATCH_SIZE != 0)
            {
                numIterations++;
            }

            for (int currIter = 0; currIter < numIterations; currIter++)
            {
                var qf = BuildRoadwayIdQueryFilter(clGuids, _lrs.FieldNames.Centerline.RoadwayId, BATCH_SIZE, currIter);
                // Gathers every sequence that still points at one of the candidate GUIDs, 500
                // GUIDs per query.
                var tempCLSeqs = csr.GetMultipleAsList(qf, false, null, 100);

                if (tempCLSeqs != null && tempCLSeqs.Count > 0)
                {
                    clSeqs.AddRange(tempCLSeqs);
                }
            }

            List<Guid> clGuidsToDelete = new List<Guid>();

            foreach (var guid in clGuids)
            {
                // A GUID with no surviving sequence is marked for deletion. For example, with
                // candidates G1 and G2 and one remaining sequence on G1, only G2's centerline is
                // deleted.
                if (!clSeqs.Exists(cs => cs.RoadwayId == guid))
                {
                    clGuidsToDelete.Add(guid);
                }
            }

            numIterations = clGuidsToDelete.Count / BATCH_SIZE;

            if (clGuidsToDelete.Count % BATCH_SIZE != 0)
            {
                numIterations++;
            }

            for (int currIter = 0; currIter < numIterations; currIter++)
            {
                var qf = BuildRoadwayIdQueryFilter(clGuidsToDelete, _lrs.FieldNames.Centerline.RoadwayId, BATCH_SIZE, currIter);
                DeleteRows(_lrs.CenterlineFeatureClass as ITable, qf);
            }
        }

        /// <summary>
        /// Deletes every row that the filter matches, in one call and without a cursor.
        /// </summary>
        private void DeleteRows(ITable table, IQueryFilter qf)
        {
            table.DeleteSearchedRows(qf);
        }

        /// <summary>
        /// Builds "&lt;field&gt; IN (...)" for the routes at positions iteration*batchSize up to
        /// the next batch boundary or the end of the list. Each ID has its single quotes escaped
        /// and is quoted when the field is a string. Callers keep iteration below their batch
        /// count, so each slice has at least one ID. Routes sharing an ID with different dates put
        /// that ID in the list more than once.
        /// </summary>
        private IQueryFilter BuildRouteIdQueryFilter(List<NetworkFeature> routes, string routeIdField, bool isRouteIdFieldTypeString, int batchSize, int iteration)
        {
            var currIter = iteration;

            IQueryFilter queryFilter = new QueryFilterClass();
            
            queryFilter.WhereClause = "";

            for (var j = currIter * batchSize; j < routes.Count && j < (currIter + 1) * batchSize; j++)
            {
                var routeId = routes[j].RouteId.ToString();

                // The closing test matches the last item overall or the last item of this batch.
                // Earlier items are appended with a trailing comma, and the final step wraps the
                // accumulated list in the IN clause.
                if ((j == routes.Count - 1) || (j == (currIter + 1) * batchSize - 1))
                {
                    queryFilter.WhereClause = routeIdField + " IN (" + queryFilter.WhereClause + routeId.EscapeSingleQuotes().Enquote(isRouteIdFieldTypeString) + ")";
                }
                else
                {
                    queryFilter.WhereClause += routeId.EscapeSingleQuotes().Enquote(isRouteIdFieldTypeString) + ",";
                }
            }

            return queryFilter;
        }

        /// <summary>
        /// Like BuildRouteIdQueryFilter, but for GUIDs. Each one is written as an uppercase,
        /// bracketed string and always quoted. The batch end in the closing test uses the
        /// BATCH_SIZE constant.
        /// </summary>
        private IQueryFilter BuildRoadwayIdQueryFilter(List<Guid> guids, string roadwayIdField, int batchSize, int iteration)
        {
            var currIter = iteration;

            IQueryFilter queryFilter = new QueryFilterClass();
          
            queryFilter.WhereClause = "";

            for (var j = currIter * batchSize; j < guids.Count && j < (currIter + 1) * batchSize; j++)
            {
                var roadwayId = guids[j].ToBracketedUpperCaseString().Enquote(quote: true);

                if (j == guids.Count - 1 || j == (currIter + 1) * BATCH_SIZE - 1)
                {
                    queryFilter.WhereClause = roadwayIdField + " IN (" + queryFilter.WhereClause + roadwayId + ")";
                }
                else
                {
                    queryFilter.WhereClause += roadwayId + ",";
                }
            }

            return queryFilter;
        }
    }
}
