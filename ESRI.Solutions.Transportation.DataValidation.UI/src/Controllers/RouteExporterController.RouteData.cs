/*
 * Loads the data a route export needs for one batch of route IDs into caches shared across the
 * controller, builds the edit-log filters for the current export mode, and prepares the output
 * spatial reference. The edit-log filters are built from _exportMode and the stored invocation and
 * LRS times. ReadRouteData fills the network feature, edit-log, centerline sequence, concurrency
 * feature, calibration point and LRM translation caches for the slice of route IDs picked by
 * iteration and groupSize. Outside ExportAll mode, ReadDominanceData reads _networkFeatureCache
 * and _concurrencyFeatureCache, so ReadRouteData must run first for the same iteration.
 * MakeSpatialReference only sets _outputGeometryDef and _outputSR and does not touch the caches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.DataManagementTools;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geoprocessor;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Plugin;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.Transportation.DataValidation.UI.ViewModels;
using Logger = NLog.Logger;
using ESRI.Solutions.LocationReferencing.Core;
using ESRI.Solutions.LocationReferencing.Core.ArcGIS;
using Properties = ESRI.Solutions.Transportation.DataValidation.UI.Properties;
using Utils = ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.Core.DAL.Transactions;

namespace ESRI.Solutions.Transportation.DataValidation.UI.Controllers
{
    public partial class RouteExporterController
    {
        /// <summary>
        /// Builds a query filter whose where clause depends on _exportMode. In ExportAll mode it is
        /// a temporal view at _lrsTime, or unrestricted when no LRS time is set. In every other
        /// mode it compares edit-log TransactionDate values with the stored invocation times.
        /// </summary>
        private IQueryFilter GetQueryFilterForRouteIds(Lrs lrs, Network network)
        {
            IQueryFilter queryFilter = new QueryFilterClass();
            // ExportAll ignores edit history and only restricts by the network's from/to date
            // fields.
            if (_exportMode == ExportMode.ExportAll)
            {
                if (_lrsTime.HasValue)
                {
                    // Uses the network's own from/to date field names and the LRS workspace, so
                    // the clause matches that feature class's schema.
                    TemporalViewDateImplementation temporalViewDateImplementation =
                        new TemporalViewDateImplementation(network.FromDateFieldName, network.ToDateFieldName,
                            _lrsTime, lrs.FeatureWorkspace as IWorkspace);
                    queryFilter.WhereClause = temporalViewDateImplementation.GetTemporalWhereClause(false);
                }
                else
                {
                    queryFilter.WhereClause = "";
                }
            }
            else
            {
                // Timestamps are formatted for the workspace's DBMS because each literal is
                // spliced directly into the SQL text.
                DBMSType dbmsType = (lrs.FeatureWorkspace as IWorkspace).GetDBMSType();
                string lastInvokedTime = _lastInvokedTime.Value.FormatDateTime(dbmsType);
                if (_exportMode == ExportMode.SelectChangedRoutes)
                {
                    string invocationTime = _currentInvocationTime.Value.FormatDateTime(dbmsType);
                    string lastLrsTime = _lastLrsTime.Value.FormatDateTime(dbmsType);
                    string lrsTime = _lrsTime.Value.FormatDateTime(dbmsType);
                    if (_lastInvokedTime.HasValue)
                    {
                        // Two alternatives joined by OR; SQL binds AND tighter than OR, so each
                        // side groups as written. The first side takes edits logged in (last
                        // invocation, current invocation] that are active at lrsTime. The second
                        // takes older edits whose FromDate falls in (lastLrsTime, lrsTime] and
                        // that are still active at lrsTime. Together they cover new edits and
                        // earlier edits that only became effective since the last export.
                        queryFilter.WhereClause =
                            "TransactionDate > " + lastInvokedTime + " AND TransactionDate <= " + invocationTime + " AND FromDate <= " + lrsTime + " AND (ToDate > " + lrsTime + " OR ToDate IS NULL) OR " +
                            "TransactionDate <= " + lastInvokedTime + " AND FromDate > " + lastLrsTime + " AND FromDate <= " + lrsTime + " AND (ToDate > " + lrsTime + " OR ToDate IS NULL)";
                        // The OR expression is wrapped in parentheses so the LrsId and NetworkId
                        // conditions apply to both branches, not just the first.
                        queryFilter.WhereClause = "LrsId = " + lrs.LrsId.ToBracketedUpperCaseString().Enquote(true) +
                                                  " AND NetworkId = " + network.NetworkId + " AND (" + queryFilter.WhereClause +
                                                  ")";
                    }
                }
                else
                {
                    // Other modes take every edit logged at or after the last invocation. The
                    // lower bound is inclusive (>=) and there is no upper bound, unlike the (last,
                    // current] window used by SelectChangedRoutes.
                    queryFilter.WhereClause = "TransactionDate >= " + lastInvokedTime;
                }
            }
            return queryFilter;
        }

        // Collect bulk loaded RouteIds from EditLog table
        private void GetBulkLoadedRouteIds(Lrs lrs, Network network)
        {
            // The set is recreated on every call, so ExportAll leaves it empty and no stale IDs
            // carry over from a previous run.
            _bulkLoadedRouteIds = new HashSet<string>();
            if ((_exportMode == ExportMode.ExportAll))
            {
                return;
            }
            IQueryFilter queryFilter = new QueryFilterClass();
            DBMSType dbmsType = (lrs.FeatureWorkspace as IWorkspace).GetDBMSType();
            string lastInvokedTime = _lastInvokedTime.Value.FormatDateTime(dbmsType);
            string invocationTime = _currentInvocationTime.Value.FormatDateTime(dbmsType);
            if (_exportMode == ExportMode.SelectChangedRoutes)
            {
                if (_lastInvokedTime.HasValue)
                {
                    // The same (last, current] transaction window as the changed-routes filter,
                    // but without the FromDate/ToDate conditions, so every load logged in the
                    // window counts.
                    queryFilter.WhereClause = "TransactionDate > " + lastInvokedTime + " AND TransactionDate <= " +
                                              invocationTime;
                    queryFilter.WhereClause = "LrsId = " + lrs.LrsId.ToBracketedUpperCaseString().Enquote(true) +
                                              " AND NetworkId = " + network.NetworkId + " AND (" + queryFilter.WhereClause +
                                              ")";
                }
            }
            else
            {
                queryFilter.WhereClause = "TransactionDate >= " + lastInvokedTime;
            }
            EditLogRepository editLogRepository = new EditLogRepository(new ESRI.Solutions.AdvancedLRS.Core.DAL.AdvancedLrsDataset(lrs.FeatureWorkspace), lrs.UserSchemaPrefix);
            // Only edit logs whose activity is a LoadRouteInfo contribute route IDs; all other
            // activities are skipped.
            IEnumerable<EditLog> editLogs = editLogRepository.GetMultiple(queryFilter, false);
            foreach (var editLog in editLogs)
            {
                if (editLog.RouteEditModel != null && editLog.RouteEditModel.RouteEditActivity is LoadRouteInfo)
                {
                    LoadRouteInfo loadRouteInfo = editLog.RouteEditModel.RouteEditActivity as LoadRouteInfo;
                    if (!loadRouteInfo.RouteIds.IsEmpty())
                    {
                        // UnionWith merges IDs from several load transactions and removes
                        // duplicates.
                        _bulkLoadedRouteIds.UnionWith(loadRouteInfo.RouteIds);
                    }
                }
            }
        }

        // Read feature cache
        private void ReadRouteData(IFeatureClass networkFC, Lrs lrs, Network network, List<Int32> lrmTranslations, List<string> routeIds, int groupSize, int iteration)
        {
            // The elapsed time is added to _routeDataCachingElapsed at the end, so the total spans
            // all batches.
            DateTime startTime = DateTime.Now;
            // Collect routeIds for current iteration
            HashSet<string> currentRouteIds = new HashSet<string>();
            // Selects the batch slice [iteration*groupSize, min(Count, (iteration+1)*groupSize)).
            // For example, 250 IDs with groupSize 100 and iteration 2 give indices 200 to 249.
            for (int i = iteration * groupSize;
                 i < routeIds.Count() && i < (iteration + 1) * groupSize;
                 i++)
            {
                currentRouteIds.Add(routeIds[i]);
            }

            // Decides whether route IDs are quoted in the IN lists; the same flag is applied to
            // the centerline, calibration point and edit-log lists.
            bool isStringFieldType = networkFC.Fields.IsStringFieldType(network.PersistedFeatureClassRouteIdFieldName);
            string whereClause = "";
            string whereClause1 = "";
            string whereClause2 = "";
            string whereClause3 = "";
            // Builds four IN lists over the same slice, one per target table's route-ID column.
            // Earlier elements append "value,". The element that is last in the slice or last
            // overall closes the list by prefixing "Field IN (" and adding ")". For IDs A, B, C
            // this gives "A,B," and then "Field IN (A,B,C)".
            for (int i = iteration * groupSize;
                 i < routeIds.Count() && i < (iteration + 1) * groupSize;
                 i++)
            {
                if (i == routeIds.Count() - 1 || i == (iteration + 1) * groupSize - 1)
                {
                    // Last element
                    whereClause = network.PersistedFeatureClassRouteIdFieldName + " IN (" + whereClause +
                                  routeIds[i].EscapeSingleQuotes().Enquote(isStringFieldType) + ")";
                    whereClause1 = lrs.FieldNames.CenterlineSequence.RouteId + " IN (" + whereClause1 +
                                   routeIds[i].EscapeSingleQuotes().Enquote(isStringFieldType) + ")";
                    whereClause2 = lrs.FieldNames.CalibrationPoint.RouteId + " IN (" + whereClause2 +
                                   routeIds[i].EscapeSingleQuotes().Enquote(isStringFieldType) + ")";
                    // The edit-log list uses a literal RouteId column name, because it is matched
                    // against the edit log rather than an LRS-configured field.
                    whereClause3 = "RouteId IN (" + whereClause3 + routeIds[i].EscapeSingleQuotes().Enquote(isStringFieldType) +
                                   ")";
                }
                else
                {
                    whereClause = whereClause + routeIds[i].EscapeSingleQuotes().Enquote(isStringFieldType) + ",";
                    whereClause1 = whereClause1 + routeIds[i].EscapeSingleQuotes().Enquote(isStringFieldType) + ",";
                    whereClause2 = whereClause2 + routeIds[i].EscapeSingleQuotes().Enquote(isStringFieldType) + ",";
                    whereClause3 = whereClause3 + routeIds[i].EscapeSingleQuotes().Enquote(isStringFieldType) + ",";
                }
            }
            IQueryFilter qf = new QueryFilterClass();
            qf.WhereClause = whereClause;
            //  Cache network feature
            _networkFeatureCache = new List<IFeature>();
            using (var comReleaser = new ComReleaser())
            {
                IFeatureCursor fCursor = networkFC.Search(qf, false);
                // The cursor is registered with the ComReleaser so it is released when the using
                // block ends.
                comReleaser.ManageLifetime(fCursor);
                IFeature networkFeature;

                while ((networkFeature = fCursor.NextFeature()) != null)
                {
                    _networkFeatureCache.Add(networkFeature);
                }
            }
            //  Cache editLog
            EditLogRepository editLogRepository;
            // ExportAll needs no edit history, so an empty list stands in for the edit-log cache.
            if (_exportMode == ExportMode.ExportAll)
            {
                _editlogCache = new List<EditLog>();
            }
            else
            {
                editLogRepository = new EditLogRepository(new ESRI.Solutions.AdvancedLRS.Core.DAL.AdvancedLrsDataset(lrs.FeatureWorkspace),
                    lrs.UserSchemaPrefix);
                // Edit logs for this LRS and network whose RouteId is in the current batch.
                qf.WhereClause = "LrsId = " + lrs.LrsId.ToBracketedUpperCaseString().Enquote(true) + " AND NetworkId = " +
                                 network.NetworkId + " AND " +
                                 whereClause3;
                _editlogCache = editLogRepository.GetMultipleAsList(qf, false, null, 100);

                //  Find 'reassign route' transactions that were made to the route that merged to one of the routes,
                //   because there are 1) reclassifing route and 2) retiring route transactions that should be considered
                qf.WhereClause = "ActivityType = " + 6 + " AND LrsId = " +
                                 lrs.LrsId.ToBracketedUpperCaseString().Enquote(true) + " AND NetworkId = " +
                                 network.NetworkId + " AND NOT " +
                                 whereClause3;
                foreach (EditLog editlog in editLogRepository.GetMultipleAsList(qf, false, null, 100))
                {
                    if (editlog.RouteEditModel != null && editlog.RouteEditModel.RouteEditActivity is ReassignRouteInfo)
                    {
                        ReassignRouteInfo reassignRouteInfo = editlog.RouteEditModel.RouteEditActivity as ReassignRouteInfo;
                        if (!string.IsNullOrEmpty(reassignRouteInfo.NewRouteId) && currentRouteIds.Contains(reassignRouteInfo.NewRouteId))
                        {
                            _editlogCache.Add(editlog);
                        }
                    }
                }
            }

            // First fetches the centerline sequences of the batch's routes in this network. The
            // loop below then fetches every centerline sequence on the same roadways, with no
            // network filter, so routes of other networks that share a roadway also enter
            // _centerlineSequenceCache.
            qf.WhereClause = lrs.FieldNames.CenterlineSequence.NetworkId + " = " + network.NetworkId + " AND " +
                             whereClause1;
            CenterlineSequenceRepository centerlineSequenceRepository = new CenterlineSequenceRepository(lrs,
                false);
            List<CenterlineSequence> centerlineSequences = centerlineSequenceRepository.GetMultipleAsList(qf, false, null, 100);
            // Ceiling division that gives the number of roadway batches. With 250 sequences and
            // groupSize 100, 250/100 = 2 and 2.5 ≠ 2, so it becomes 3. With 200 it stays 2, and
            // with 0 no loop runs.
            int loopLength = (centerlineSequences.Count / groupSize);
            if ((((double)centerlineSequences.Count) / groupSize != System.Math.Truncate( (double) ((double)centerlineSequences.Count / groupSize))))
            {
                loopLength++;
            }
            _centerlineSequenceCache = new List<CenterlineSequence>();
            for (int j = 0; j < loopLength; j++)
            {
                string qualifiers = "";
                for (int i = j * groupSize;
                     i < centerlineSequences.Count && i < (j + 1) * groupSize;
                     i++)
                {
                    // Builds the roadway IN list the same way as the route lists. RoadwayId is a
                    // nullable GUID and is read with .Value, so each fetched sequence must have a
                    // roadway ID.
                    if (i == centerlineSequences.Count - 1 || i == (j + 1) * groupSize - 1)
                    {
                        // Last element
                        qualifiers = lrs.FieldNames.CenterlineSequence.RoadwayId + " IN (" + qualifiers +
                                     centerlineSequences[i].RoadwayId.Value.ToBracketedUpperCaseString().Enquote(true) + ")";
                    }
                    else
                    {
                        qualifiers = qualifiers +
                                     centerlineSequences[i].RoadwayId.Value.ToBracketedUpperCaseString().Enquote(true) + ",";
                    }
                }
                qf.WhereClause = qualifiers;
                _centerlineSequenceCache.AddRange(centerlineSequenceRepository.GetMultipleAsList(qf, false, null, 100));
            }
            if (_exportMode != ExportMode.ExportAll)
            {
                //  Cache concurrency feature
                List<string> neededConcurrencyRouteIds =
                    _centerlineSequenceCache.Where(r => r.NetworkId == network.NetworkId).Select(r => r.RouteId).Distinct()
                        .ToList();
                // Same ceiling-division batching as the roadway loop, so no IN list has more than
                // groupSize values.
                loopLength = neededConcurrencyRouteIds.Count / groupSize;
                if ((((double) neededConcurrencyRouteIds.Count) / groupSize !=
                     System.Math.Truncate((double) ((double) neededConcurrencyRouteIds.Count / groupSize))))
                {
                    loopLength++;
                }
                _concurrencyFeatureCache = new List<IFeature>();
                for (int j = 0; j < loopLength; j++)
                {
                    // A new ComReleaser for each batch releases each cursor before the next search
                    // starts.
                    using (var comReleaser = new ComReleaser())
                    {
                        string qualifiers = "";
                        for (int i = j * groupSize;
                             i < neededConcurrencyRouteIds.Count && i < (j + 1) * groupSize;
                             i++)
                        {
                            if (i == neededConcurrencyRouteIds.Count - 1 || i == (j + 1) * groupSize - 1)
                            {
                                // Last element
                                qualifiers = network.PersistedFeatureClassRouteIdFieldName + " IN (" + qualifiers +
                                             neededConcurrencyRouteIds[i].EscapeSingleQuotes()
                                                 .Enquote(isStringFieldType) +
                                             ")";
                            }
                            else
                            {
                                qualifiers = qualifiers +
                                             neededConcurrencyRouteIds[i].EscapeSingleQuotes().Enquote(isStringFieldType) +
                                             ",";
                            }
                        }
                        qf.WhereClause = qualifiers;
                        IFeatureCursor fCursor = networkFC.Search(qf, false);
                        comReleaser.ManageLifetime(fCursor);
                        IFeature networkFeature;

                        while ((networkFeature = fCursor.NextFeature()) != null)
                        {
                            _concurrencyFeatureCache.Add(networkFeature);
                        }
                    }
                }
            }
            //  Cache calibrationPoint
            CalibrationPointRepository calibrationPointRepository = new CalibrationPointRepository(lrs,
                false);
            // Calibration points for the batch's routes in this network. The LRM loop below
            // appends points for translated networks to the same list.
            qf.WhereClause = lrs.FieldNames.CalibrationPoint.NetworkId + " = " + network.NetworkId + " AND " +
                             whereClause2;
            _calibrationPointCache =
                calibrationPointRepository.GetMultipleAsList(qf, false, null, 100);
            //  Cache LRM translation feature
            _lrmtransFeatureCache = new List<List<IFeature>>();
            // lrmTranslations holds network IDs and runs in parallel with _lrmFCs: entry i of
            // _lrmtransFeatureCache holds features read from _lrmFCs[i] for the network with ID
            // lrmTranslations[i].
            for (Int32 i = 0; i < lrmTranslations.Count; i++)
            {
                List<IFeature> lrmtransFeatureCachePerNetwork = new List<IFeature>();
                _lrmtransFeatureCache.Add(lrmtransFeatureCachePerNetwork);
                Network lrm = lrs.Networks.Find((nw) => nw.NetworkId == lrmTranslations[i]);
                // isStringFieldType is reassigned for each LRM feature class. Every use for the
                // main network happens before this loop.
                isStringFieldType = _lrmFCs[i].Fields.IsStringFieldType(lrm.PersistedFeatureClassRouteIdFieldName);
                // Only routes of the translated network that share a roadway with the batch are
                // fetched, found through the cross-network centerline cache built above.
                List<string> neededLrmRouteIds =
                    _centerlineSequenceCache.Where(r => r.NetworkId == lrm.NetworkId).Select(r => r.RouteId).Distinct().ToList();
                int tLoopLength = neededLrmRouteIds.Count / groupSize;
                if ((((double) neededLrmRouteIds.Count) / groupSize != System.Math.Truncate((double) ((double) neededLrmRouteIds.Count / groupSize))))
                {
                    tLoopLength++;
                }
                for (int j = 0; j < tLoopLength; j++)
                {
                    using (var comReleaser = new ComReleaser())
                    {
                        string qualifiers = "";
                        string qualifiers1 = "";
                        for (int k = j * groupSize;
                             k < neededLrmRouteIds.Count && k < (j + 1) * groupSize;
                             k++)
                        {
                            if (k == neededLrmRouteIds.Count - 1 || k == (j + 1) * groupSize - 1)
                            {
                                // Last element
                                qualifiers = lrm.PersistedFeatureClassRouteIdFieldName + " IN (" + qualifiers +
                                             neededLrmRouteIds[k].EscapeSingleQuotes()
                                                 .Enquote(isStringFieldType) + ")";
                                qualifiers1 = lrs.FieldNames.CalibrationPoint.RouteId + " IN (" + qualifiers1 +
                                              neededLrmRouteIds[k].EscapeSingleQuotes()
                                                  .Enquote(isStringFieldType) + ")";
                            }
                            else
                            {
                                qualifiers = qualifiers +
                                             neededLrmRouteIds[k].EscapeSingleQuotes().Enquote(isStringFieldType) + ",";
                                qualifiers1 = qualifiers1 +
                                              neededLrmRouteIds[k].EscapeSingleQuotes().Enquote(isStringFieldType) + ",";
                            }
                        }
                        qf.WhereClause = qualifiers;
                        IFeatureCursor fCursor = _lrmFCs[i].Search(qf, false);
                        comReleaser.ManageLifetime(fCursor);
                        IFeature lrmFeature;

                        while ((lrmFeature = fCursor.NextFeature()) != null)
                        {
                            lrmtransFeatureCachePerNetwork.Add(lrmFeature);
                        }

                        // Calibration points of the translated routes are filtered by the LRM
                        // network's ID and appended to the shared calibration point cache.
                        qf.WhereClause = lrs.FieldNames.CalibrationPoint.NetworkId + " = " + lrm.NetworkId + " AND " +
                                         qualifiers1;
                        _calibrationPointCache.AddRange(
                            calibrationPointRepository.GetMultipleAsList(qf, false,
                                null, 100));
                    }
                }
            }
            // Adds this batch's duration to the running caching total.
            _routeDataCachingElapsed += (DateTime.Now - startTime);
        }

        /// <summary>
        /// Clones the input geometry definition so _outputGeometryDef can be edited without
        /// changing the source. Without a wkid, the source spatial reference is kept but must have
        /// valid XY and M tolerances. With a wkid, a projected coordinate system is created and the
        /// source XY, M and Z resolution and tolerance are copied into it. On failure it returns
        /// false with an error added to _gpMessages.
        /// </summary>
        private bool MakeSpatialReference(IGeometryDef geometryDef, int? wkid)
        {
            try
            {
                _outputGeometryDef = geometryDef.Clone<IGeometryDef>();
                _outputSR = _outputGeometryDef.SpatialReference;
                if (!wkid.HasValue)
                {
                    var sr = (_outputSR as ISpatialReferenceTolerance);
                    if (sr.MToleranceValid != esriSRToleranceEnum.esriSRToleranceOK ||
                        sr.XYToleranceValid != esriSRToleranceEnum.esriSRToleranceOK)
                    {
                        _gpMessages.AddError(0,
                            "MakeSpatialReference() failed: Invalid MTolerance and/or XYTolerance of the input network feature class");
                        return false;
                    }
                }
                else
                {
                    // The wkid is always built as a projected coordinate system.
                    var sr = (GdbFactory.CreateSpatialReferenceFactory().CreateProjectedCoordinateSystem(wkid.Value) as
                        ISpatialReferenceResolution);
                    // Resolution is copied before tolerance so the M-resolution check below can
                    // compare it with the copied M tolerance.
                    sr.set_XYResolution(true,
                        ((ISpatialReferenceResolution) geometryDef.SpatialReference).get_XYResolution(true));
                    sr.MResolution = ((ISpatialReferenceResolution) geometryDef.SpatialReference).MResolution;
                    sr.set_ZResolution(true,
                        ((ISpatialReferenceResolution) geometryDef.SpatialReference).get_ZResolution(true));
                    var t = (sr as ISpatialReferenceTolerance);
                    t.XYTolerance = ((ISpatialReferenceTolerance) geometryDef.SpatialReference).XYTolerance;
                    t.MTolerance = ((ISpatialReferenceTolerance) geometryDef.SpatialReference).MTolerance;
                    // Keeps the M resolution no larger than half the M tolerance. For example,
                    // tolerance 0.001 with resolution 0.001 exceeds 0.0005, so the resolution is
                    // reset to 0.0001.
                    if (sr.MResolution > t.MTolerance / 2)
                    {
                        sr.MResolution = t.MTolerance / 10;
                    }
                    t.ZTolerance = ((ISpatialReferenceTolerance) geometryDef.SpatialReference).ZTolerance;
                    // The new reference is written back into the cloned geometry definition so the
                    // output definition and _outputSR match.
                    _outputSR = sr as ISpatialReference;
                    (_outputGeometryDef as IGeometryDefEdit).SpatialReference = _outputSR;
                }
                return true;
            }
            catch (Exception exc)
            {
                // Any ArcObjects exception is logged and reported through _gpMessages, and the
                // method returns false instead of throwing.
                Logger.InfoException("MakeSpatialReference() failed: " + exc.Message, exc);
                _gpMessages.AddError(0, String.Format(Properties.Resources.MakeSpatialReferenceError, exc.Message));
                return false;
            }
        }

        /// <summary>
        /// Runs the Find Concurrencies tool into a scratch table named for the iteration and
        /// records the output field indexes. In ExportAll mode the tool runs only when iteration is
        /// 0 or less, over the whole feature class, and later iterations reuse that table. In other
        /// modes it runs for every batch over the cached features, and its rows are loaded into
        /// _dominanceRowCache.
        /// </summary>
        private bool ReadDominanceData(Lrs lrs, IFeatureClass networkFc, List<string> routeIds, int groupSize, int iteration)
        {
            DateTime startTime = DateTime.Now;
            string outputName = "FindConcurrencies_Output" + iteration.ToString();
            // The full scratch path is passed to the tool; the table is opened afterwards by its
            // bare name within the same workspace.
            string dominanceTableName = this._scratchWorkspace.PathName + "\\" + outputName;
            if ((_exportMode != ExportMode.ExportAll) || (iteration <= 0))
            {
                // routes stays null in ExportAll mode, so no selection is passed to the tool.
                ISelectionSet routes = null;
                if (_exportMode != ExportMode.ExportAll)
                {
                    // The OID set stops a feature from being added twice, since the concurrency
                    // cache also contains the batch's own routes.
                    HashSet<int> intersect = new HashSet<int>();
                    // Starts from an empty ID-set selection on the network class, so only the OIDs
                    // added below are processed.
                    routes = networkFc.Select(null, esriSelectionType.esriSelectionTypeIDSet, esriSelectionOption.esriSelectionOptionEmpty, null);
                    foreach (IFeature current in _networkFeatureCache)
                    {
                        if (!intersect.Contains(current.OID))
                        {
                            routes.Add(current.OID);
                            intersect.Add(current.OID);
                        }
                    }
                    foreach (IFeature current in _concurrencyFeatureCache)
                    {
                        if (!intersect.Contains(current.OID))
                        {
                            routes.Add(current.OID);
                            intersect.Add(current.OID);
                        }
                    }
                }
                // If the tool fails, the method returns false before the table is opened and
                // before the timer is updated.
                if (!RunFindConcurrenciesGpTool(networkFc, routes, dominanceTableName))
                {
                    return false;
                }
                _dominanceTable = ((IFeatureWorkspace)_scratchWorkspace).OpenTable(outputName);
                // Field indexes are stored for later row reads. FindField returns -1 for any field
                // missing from the output table.
                _dominanceRouteIdIndex = _dominanceTable.FindField(DOMINANCE_ROUTE_ID_FIELD_NAME);
                _dominanceSectionIdIndex = _dominanceTable.FindField(DOMINANCE_SECTION_ID_FIELD_NAME);
                _dominanceFromMeasureIndex = _dominanceTable.FindField(DOMINANCE_FROM_MEASURE_FIELD_NAME);
                _dominanceToMeasureIndex = _dominanceTable.FindField(DOMINANCE_TO_MEASURE_FIELD_NAME);
                _dominanceFromDateIndex = _dominanceTable.FindField(DOMINANCE_FROM_DATE_FIELD_NAME);
                _dominanceToDateIndex = _dominanceTable.FindField(DOMINANCE_TO_DATE_FIELD_NAME);
                _dominanceDominantFlagIndex = _dominanceTable.FindField(DOMINANCE_DOMINANT_FLAG_FIELD_NAME);
            }
            if (_exportMode != ExportMode.ExportAll)
            {
                // Outside ExportAll the table covers only this batch, so all of its rows are
                // cached without a filter.
                _dominanceRowCache = new List<IRow>();
                using (var comReleaser = new ComReleaser())
                {
                    var rows = _dominanceTable.Search(null, false);
                    comReleaser.ManageLifetime(rows);
                    IRow row;
                    while ((row = rows.NextRow()) != null)
                    {
                        _dominanceRowCache.Add(row);
                    };
                }
            }
            // Adds this call's duration to the running concurrency-processing total.
            _concurrenciesElapsed += (DateTime.Now - startTime);
            return true;
        }
    }
}
