/*
 * Bulk-loads the polylines of a source feature class into an LRS network, writing Centerline rows,
 * CenterlineSequence rows and network feature class rows inside one workspace edit session.
 * LoadRoutes validates and prepares schema (fields, domains, subtypes, field indices), drops the
 * target tables' indices, then reads the source sorted by route id so that all features of one
 * route arrive together. Rows are buffered in lists and inserted in batches every 500 route
 * changes, with a final tail insert after the cursor is exhausted. The finally block always ends
 * the edit operation, committing only on full success, and then rebuilds the dropped indices
 * whether the load succeeded or not.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.UI.Properties;
using NLog;

namespace ESRI.Solutions.AdvancedLRS.UI
{
    public class LoadRoutesController : BasicLoadRoutesController
    {
        public LoadRoutesController(Lrs lrs)
            : base(lrs)
        {
        }

        /// <summary>
        /// Returns true only when every source feature was read and all batches were inserted; on
        /// false the edit session is discarded and the reason, if any, is left in _errorMsg.
        /// Cancellation, a failed pre-validation, an overlap that is not skipped, and any exception
        /// all lead to the same abort path in finally.
        /// </summary>
        public override bool LoadRoutes(Core.Network network, string routeIdField,
            string fromDateField, string toDateField, string[,] extraColumnsMapping, bool allowOverlaps, bool checkMalformedRouteIds,
            UpdateProgressBarDelegate updateProgressBar,
            ResetProgressBarDelegate resetProgressBar)
        {
            // Reset so that an error text left by an earlier call is not reported for this run.
            _errorMsg = String.Empty;
            DateTime stopWatchStart;
            // Stays zero unless the insert loop finishes, which the finally block relies on to
            // choose its short finalizing message.
            TimeSpan loadTransactionTimespan = TimeSpan.Zero;
            // list of indices for Centerline
            List<IIndex> indicesToDropCenterline = null;
            // list of indices for Centerline Sequence
            List<IIndex> indicesToDropCenterlineSequence = null;
            // list of indices for derived Network feature class
            List<IIndex> indicesToDropNetworkFc = null;
            // Declared outside the try so finally can rebuild its indices; it is still null there
            // if the failure happened before it was looked up.
            IFeatureClass networkFc = null; // resulting featureclass

            // The as cast gives null rather than throwing when the workspace does not implement
            // IWorkspaceEdit2.
            IWorkspaceEdit2 workspaceEdit = (_lrs.FeatureWorkspace as IWorkspaceEdit2);
            WorkspaceEditing weFacade =  new WorkspaceEditing(workspaceEdit);

            // Set to true only on the single success path, just before returning true; finally
            // uses it to decide between commit and abort.
            bool needToSave = false;

            try
            {
                if (resetProgressBar != null)
                    resetProgressBar(Resources.PreparingDataToLoad, 0, 1);

                _duplicates1 = new StringBuilder();
                _duplicates2 = new StringBuilder();
                _duplicates3OneRouteIdManyRouteNames = new StringBuilder();
                _duplicates4OneRouteNameManyRouteIds = new StringBuilder();
                _duplicates5MismatchedRouteNames = new StringBuilder();

                // Assigned before PreValidate so that a rejected load still leaves a non-null
                // value for the index rebuild in finally.
                networkFc = DynamicFeatureClass.GetNetworkFeatureClass(_lrs, network, null);

                if (!PreValidate(network, _srcPolylineFC, _lrs.CenterlineFeatureClass, networkFc, extraColumnsMapping, routeIdField,
                    checkMalformedRouteIds))
                    return false;

                // Schema work on the source and target has to finish before the index lookups
                // below, since added fields only get valid positions once they exist.
                IFeatureClass from = _srcPolylineFC;
                AddIndices(from, routeIdField);

                CopyDomains(from, extraColumnsMapping);

                AddFields(from, networkFc, extraColumnsMapping);

                if (!SetupExtraFieldIndices(network, from, networkFc, extraColumnsMapping))
                    return false;

                if (!SetupSourceRouteIdFieldIndices(network, from, extraColumnsMapping, routeIdField))
                    return false;

                CopySubtypes(from, extraColumnsMapping, fromDateField, toDateField, networkFc, network);

                /*
                 * Drop indices as tables are huge and building indices
                 * after inserting records is faster in almost all cases.
                 */
                indicesToDropCenterline = DropIndices(_lrs.CenterlineFeatureClass as ITable);
                // The lists returned here are handed back to AddIndices in finally, so the same
                // index definitions are re-created after the load.
                indicesToDropCenterlineSequence = DropIndices(_lrs.CenterlineSequenceTable);
                indicesToDropNetworkFc = DropIndices(networkFc as ITable);

                int fromRouteIdIndex = from.FindField(routeIdField);
                // An empty or null date field name gives -1 without a lookup, the same value
                // FindField returns for a missing field.
                int fromFromDateIndex = (String.IsNullOrEmpty(fromDateField)) ? -1 : from.FindField(fromDateField);
                int fromToDateIndex = (String.IsNullOrEmpty(toDateField)) ? -1 : from.FindField(toDateField);

                int toRouteIdIndex = networkFc.FindField(network.PersistedFeatureClassRouteIdFieldName);
                int toRouteNameIndex = (network.SupportsRouteName
                    ? networkFc.FindField(network.RouteNameFieldName)
                    : -1);
                int toFromDateIndex = networkFc.FindField(network.FromDateFieldName);
                int toToDateIndex = networkFc.FindField(network.ToDateFieldName);
                ICollection<IField> routeIdFields = LrsRouteUtils.GetRouteIdFields(_lrs, network);
                int fcShapeFieldIndex = _lrs.CenterlineFeatureClass.FindField(_lrs.CenterlineFeatureClass.ShapeFieldName);
                // Whether the centerline geometry stores Z is read once here and passed to every
                // ReadCenterline call.
                bool fcHasZ = _lrs.CenterlineFeatureClass.Fields.Field[fcShapeFieldIndex].GeometryDef.HasZ;

                CenterlineRepository centerlineRepository = new CenterlineRepository(_lrs, useAllAttributes: false);
                CenterlineSequenceRepository centerlineSequenceRepository =
                    new CenterlineSequenceRepository(_lrs, useAllAttributes: false);

                List<string> modifiedRoutes = new List<string>();
                
                weFacade.StartEditing(false);

                //start edit operation.
                weFacade.StartEditOperation();

                using (var disposer = new ComReleaser())
                {
                    // With true the insert cursor buffers rows in memory; they are only guaranteed
                    // written after Flush at the end of the loop.
                    IFeatureCursor newCursor = networkFc.Insert(true);
                    disposer.ManageLifetime(newCursor);
                    IFeatureBuffer buffer = networkFc.CreateFeatureBuffer();
                    disposer.ManageLifetime(buffer);

                    stopWatchStart = DateTime.Now;

                    // The total is used only to scale the progress bar.
                    int rowsTotal = from.FeatureCount(null);
                    int counter = 0;

                    if (resetProgressBar != null)
                        resetProgressBar(null, 0, rowsTotal);

                    // bulk lists
                    List<Centerline> centerlines = new List<Centerline>();
                    List<CenterlineSequence> centerlineSequences = new List<CenterlineSequence>();
                    List<NetworkFeature> networkFeatures = new List<NetworkFeature>();
                    List<NetworkFeature> networkFeaturesRouteNameCheck = new List<NetworkFeature>();

                    IQueryFilter qf = new QueryFilterClass();
                    disposer.ManageLifetime(qf);

                    // Ordering by route id is what makes the currentRouteId comparison below work:
                    // each route's features must arrive contiguously or a route would be treated
                    // as new more than once.
                    qf.AddOrderByClause(from, routeIdField);

                    // The recycling cursor reuses one feature object for each NextFeature call, so
                    // every value is copied into route, centerline and network feature objects
                    // within the same iteration.
                    IFeatureCursor sourceLinesCursor = from.Search(qf, true);

                    disposer.ManageLifetime(sourceLinesCursor);
                    IFeature feature;

                    string currentRouteId = null;
                    List<CenterlineSequence> perRouteCenterlineSequences = new List<CenterlineSequence>();

                    // Starts at -1 so the first route brings it to 0; the first batch is inserted
                    // when the 501st distinct route id appears, by which point 500 complete routes
                    // are buffered.
                    int commitModCount = -1;
                    // Once set, no further batch is inserted, and the method returns false after
                    // the loop so the whole edit operation is aborted.
                    bool isExceptionRoutesOverlap = false;

                    while ((feature = sourceLinesCursor.NextFeature()) != null)
                    {
                        counter++;
                        if (_canceled)
                            return false;

                        // read source route to NetworkRoute
                        NetworkRoute route = ReadNetworkRoute(feature, routeIdFields, network, fromFromDateIndex, fromToDateIndex);
                        // Every feature adds its route id here, even ones skipped later, so this
                        // list holds duplicates until it is filtered before the edit log is
                        // written.
                        string routeId = network.GetRouteId(route);
                        modifiedRoutes.Add(routeId);

                        if (currentRouteId != routeId)
                        {
                            // this block deals with new route_id
                            // commit records to table/fc
                            // in a standard source table all data is sorted by RouteId
                            // to use a bulk insert cursor all records with same RouteId should be processed at the same time

                            centerlineSequences.AddRange(perRouteCenterlineSequences);
                            // The sequences of the finished route move into the bulk list only at
                            // a route change, so overlap checks for a route only compare against
                            // features of that same route.
                            perRouteCenterlineSequences.Clear();
                            
                            currentRouteId = routeId;

                            //count processed route num to commit them by group
                            commitModCount++;

                            // Batching by route boundaries keeps all rows of one route in the same
                            // insert; for example, with 1,200 routes two batches of 500 are
                            // inserted inside the loop and the remaining 200 in the tail save.
                            if (commitModCount >= 500)
                            {
                                commitModCount = 0;

                                if (!isExceptionRoutesOverlap)
                                {
                                    InsertRecords(centerlineRepository, centerlineSequenceRepository,
                                        centerlines,
                                        centerlineSequences);

                                    // Networkfc, don't need new ids as they're unique to network route
                                    InsertNetworkFeatures(network, newCursor, buffer, networkFeatures,
                                        networkFeaturesRouteNameCheck,
                                        fromFromDateIndex, fromToDateIndex, toRouteIdIndex,
                                        toRouteNameIndex, toFromDateIndex, toToDateIndex);
                                }

                                // The buffered network features are dropped after each batch,
                                // including when the overlap flag stopped the insert.
                                networkFeatures.Clear();

                                ProcessApplicationEvents();
                            }
                        }
                        else
                        {
                            //same route id gripping
                            bool isCanBeHigh;
                            // IsOverlap sees only the earlier features of the current route; when
                            // it reports an overlap, the feature is skipped if isCanBeHigh is
                            // false, and otherwise the load is marked to fail.
                            if (IsOverlap(network, feature, route, perRouteCenterlineSequences, allowOverlaps, 
                                    out isCanBeHigh))    
                            {
                                if (!isCanBeHigh)
                                    continue;

                                isExceptionRoutesOverlap = true;
                            }
                        }

                        // A route id / route name mismatch skips the feature before any
                        // centerline, sequence or network row is built for it.
                        if (IsRouteIdRouteNameMismatch(network, networkFeaturesRouteNameCheck,
                                        feature, fromRouteIdIndex, _srcRouteNameIndex))
                            continue;

                        //values needed to add to centerlines
                        Centerline centerline = ReadCenterline(feature.Shape, fcHasZ);
                        
                        centerlines.Add(centerline);

                        //CenterlineSequence - don't cache Centerline as inserting it changes its Id
                        CenterlineSequence centerlineSequence = ReadCenterlineSequence(route, centerline,
                            network.NetworkId, routeId);

                        // Held per route and moved into centerlineSequences only at the next route
                        // change or in the tail save.
                        perRouteCenterlineSequences.Add(centerlineSequence);

                        NetworkFeature networkFeature = ReadNetworkFeature(feature, fromRouteIdIndex, fromFromDateIndex,
                            fromToDateIndex);

                        networkFeatures.Add(networkFeature);

                        // Only networks with route names keep this second list, which
                        // IsRouteIdRouteNameMismatch and InsertNetworkFeatures use for the name
                        // checks.
                        if (network.SupportsRouteName)
                            networkFeaturesRouteNameCheck.Add(networkFeature);

                        //interactive
                        if (updateProgressBar != null)
                        {
                            // For example, counter 250 of rowsTotal 1,000 gives 25; dividing by a
                            // double avoids integer division, which would give 0 for every row
                            // before the last.
                            int percentage = (int)((counter / (double)rowsTotal) * 100);
                            updateProgressBar(String.Format(Resources.LoadingRoutesCountAndPercent, counter, rowsTotal, percentage));
                        }

                        // Pumping the message loop every 100 features keeps the UI responsive,
                        // including the cancel flag checked at the top of the loop.
                        if (counter%100 == 0)
                            ProcessApplicationEvents();
                    }

                    // Returning here skips the tail save, and finally aborts the edit operation,
                    // so nothing from this run is kept.
                    if (isExceptionRoutesOverlap)
                        return false;

                    //tail save
                    centerlineSequences.AddRange(perRouteCenterlineSequences);
                    // Inserts what the last route and any routes since the last batch left in the
                    // lists.
                    InsertRecords(centerlineRepository, centerlineSequenceRepository, centerlines,
                                        centerlineSequences);

                    // NetworkFeatureClass, don't need new ids as they're unique to network route
                    InsertNetworkFeatures(network, newCursor, buffer, networkFeatures,
                                                      networkFeaturesRouteNameCheck, fromFromDateIndex, fromToDateIndex,
                                                      toRouteIdIndex, toRouteNameIndex, toFromDateIndex, toToDateIndex);

                    ProcessApplicationEvents();

                    sourceLinesCursor.ReleaseComObject();

                    // Writes out the rows the buffered insert cursor still holds in memory.
                    newCursor.Flush(); // Complete insertion of network features.
                    ProcessApplicationEvents();

                    // Removes empty ids and the per-feature duplicates, so the edit log gets each
                    // touched route once.
                    modifiedRoutes = modifiedRoutes.Where(r => !string.IsNullOrEmpty(r)).Distinct().ToList();
                    WriteToEditLog(_lrs, network, modifiedRoutes);

                    // The measured time covers reading and inserting only; stopping the edit
                    // session and rebuilding indices are timed separately below.
                    loadTransactionTimespan = DateTime.Now.Subtract(stopWatchStart);
                    _loadRoutesTime = loadTransactionTimespan;
                    Logger.Debug(("LoadRoutes(): Time Elapsed: " + loadTransactionTimespan.Hours.ToString("00") + ":" +
                                    loadTransactionTimespan.Minutes.ToString("00") + ":" +
                                    loadTransactionTimespan.Seconds.ToString("00")));
                }

                needToSave = true;
                return true;
            }
            catch (Exception ex)
            {
                // Any exception ends the load with false; the formatted message in _errorMsg is
                // what the caller can show.
                Logger.InfoException("LoadRoutes() failed: " + ex.Message, ex);
                _errorMsg = String.Format(Resources.LoadRoutesError, ex.Message);
                return false;
            }
            finally
            {
                if (updateProgressBar != null)
                {
                    string finalizingMsg;
                    // A load under 30 seconds, or one that never finished, gets the plain message
                    // without a time estimate.
                    if (loadTransactionTimespan < new TimeSpan(0, 0, 30))
                    {
                        finalizingMsg = Resources.FinalizingTransaction;
                    }
                    else
                    {
                        //guess time to finish with some magic
                        int minutes = Convert.ToInt32(0.4 * loadTransactionTimespan.TotalMinutes);
                        if (minutes > 1)
                            finalizingMsg = String.Format(Resources.FinalizingEstimatedTime, minutes);
                        else
                            finalizingMsg = Resources.FinalizingMayTakeTime;
                    }
                    updateProgressBar(finalizingMsg);
                    Application.DoEvents();
                }

                // The operation is stopped, and so kept, only on success; every other exit aborts
                // it.
                if (needToSave)
                    weFacade.StopEditOperation();
                else
                {
                    if (updateProgressBar != null)
                        updateProgressBar(Resources.AbortingEditOperation);
                    Application.DoEvents();

                    weFacade.AbortEditOperation();
                }

                DateTime start = DateTime.Now;
                // Passing needToSave either saves the session's edits or discards them; the
                // elapsed time is kept in _stopEditTime.
                weFacade.StopEditing(needToSave);
                _stopEditTime = DateTime.Now - start;
                Logger.Debug("workspaceEdit.StopEditing(saveEdits) time=" + _stopEditTime.TotalSeconds);

                if (resetProgressBar != null)
                    resetProgressBar(Resources.RebuildingCenterlineIndices, 0, 4);

                // re-add indices (if any)
                start = DateTime.Now;
                // Index rebuilding runs after the edit session ends and on both success and
                // failure, so dropped indices are put back in either case.
                AddIndices(_lrs.CenterlineFeatureClass as ITable, indicesToDropCenterline);
                Logger.Debug("Indices for Centerline feature class were added in " +
                                (DateTime.Now - start).TotalSeconds + " seconds");

                if (updateProgressBar != null)
                {
                    updateProgressBar(Resources.RebuildingCenterlineSequenceIndices);
                    Application.DoEvents();
                }
                start = DateTime.Now;

                AddIndices(_lrs.CenterlineSequenceTable, indicesToDropCenterlineSequence);
                Logger.Debug("Indices for CenterlineSequence Table were added in " +
                                (DateTime.Now - start).TotalSeconds + " seconds");

                if (updateProgressBar != null)
                {
                    updateProgressBar(Resources.RebuildingNetworkIndices);
                    Application.DoEvents();
                }
                start = DateTime.Now;

                // add indices only for derived feature class
                if (networkFc != null)
                {
                    AddIndices(networkFc as ITable, indicesToDropNetworkFc);
                }

                Logger.Debug("Indices for Network feature class were added in  " +
                                (DateTime.Now - start).TotalSeconds + " seconds");
            }
        }
    }
}
