/*
 * Exports one LRS network's routes into a temporary file geodatabase and packs it, with a log
 * file, into a zip at the requested path. SetDateTimes has to run first: it stores the time window
 * and picks the export mode, and FilterNetworkFeatureByTime and IsRouteCreatedByReassign read
 * both. ExportRoutes builds the output schema and writes a details row plus network rows. It then
 * walks the sorted route ids in batches of 500 and reads each batch's route and dominance data.
 * For each cached feature that passes the time filter it writes route, gap, concurrency and LRM
 * translation rows through insert cursors shared by the helpers. Elapsed-time fields filled by the
 * helpers are logged when the export ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.DataSourcesFile;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geoprocessor;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.Transportation.DataValidation.Core;
using ESRI.Solutions.Transportation.DataValidation.UI.Properties;
using Ionic.Zip;
using NLog;

namespace ESRI.Solutions.Transportation.DataValidation.UI.Controllers
{
    public partial class RouteExporterController
    {
        /// <summary>
        /// Chooses the export mode from which times are supplied. With no last invoked time and no
        /// last LRS time it is AllRoutes. With only a last invoked time (no last LRS time, no LRS
        /// time) it is AllChangedRoutes. Every other mix is SelectChangedRoutes, including a last
        /// LRS time with no last invoked time, or a last invoked time together with an LRS time.
        /// </summary>
        public void SetDateTimes(Lrs lrs, DateTime? lastInvokedTime, DateTime? lastLrsTime, DateTime? lrsTime)
        {
            _lastInvokedTime = lastInvokedTime;
            _lastLrsTime = lastLrsTime;
            _lrsTime = lrsTime;
            // The upper bound of the edit window is read from the database clock, not the local
            // machine. SelectChangedRoutes uses it to cap transaction dates, and ExportDetails
            // stores it as the invoked time.
            _currentInvocationTime =
                GdbUtil.GetDatabaseCurrentTime(lrs.FeatureWorkspace as IWorkspace);

            if (!_lastInvokedTime.HasValue && !_lastLrsTime.HasValue)
            {
                _exportMode = ExportMode.AllRoutes;
            }
            else if (_lastInvokedTime.HasValue && !_lastLrsTime.HasValue && !_lrsTime.HasValue)
            {
                _exportMode = ExportMode.AllChangedRoutes;
            }
            else
            {
                _exportMode = ExportMode.SelectChangedRoutes;
            }
        }

        /// <summary>
        /// Returns false after adding a geoprocessing error when any step fails. It returns true on
        /// success and also when the user cancels. Exceptions are caught, logged and reported, and
        /// then control falls through to the final return false.
        /// </summary>
        public bool ExportRoutes(ITrackCancel trackCancel, Lrs lrs, Network network, string exportFile, string format,
                                 int? wkid, short? precision, List<int> lrmTranslations)
        {
            DateTime startTime = DateTime.Now;

            try
            {
                // Only the FGDB output format is handled; any other value stops the export before
                // anything is written.
                if (!format.Equals("FGDB", StringComparison.InvariantCultureIgnoreCase))
                {
                    _gpMessages.AddError(0,
                                         string.Format(
                                             ESRI.Solutions.Transportation.DataValidation.UI.Properties.Resources
                                                 .OutputFormatValueNotImplemented, format));
                    return false;
                }

                var version = lrs.FeatureWorkspace as IVersion;
                if (version != null)
                {
                    // Refreshing a versioned workspace makes the reads below see the version's
                    // current state rather than the state from when it was opened.
                    version.RefreshVersion();
                }

                //Put output in a temporary fgdb
                _gpMessages.AddMessage(ESRI.Solutions.Transportation.DataValidation.UI.Properties.Resources
                                           .CreatingTemporaryFGDB);
                var f = new FileInfo(exportFile);
                if (f.Exists)
                {
                    // An existing export file is removed up front, because the zip is saved to
                    // this same path at the end.
                    f.Delete();
                }

                // The log file sits next to the export file and is later added to the root of the
                // zip.
                string logFileName = Path.Combine(f.DirectoryName, ESRI.Solutions.Transportation.DataValidation.UI.Properties.Resources.Export + ".log");

                IWorkspace tempWorkspace;
                // The temporary file geodatabase is created in the export file's directory; its
                // folder is what gets zipped below.
                if (!CreateFGDB(f.DirectoryName, out tempWorkspace))
                {
                    _gpMessages.AddError(0,
                                         ESRI.Solutions.Transportation.DataValidation.UI.Properties.Resources
                                             .CannotCreateTemporaryFGDB);
                    return false;
                }

                //Create a temporary scratch workspace
                _scratchWorkspace = GenericUtils.CreateScratchWorkspace();
                if (_scratchWorkspace == null)
                {
                    _gpMessages.AddError(0,
                                         ESRI.Solutions.Transportation.DataValidation.UI.Properties.Resources
                                             .CannotCreateScratchWorkspace);
                    return false;
                }

                //Create schemas of the output tables
                _gpMessages.AddMessage(ESRI.Solutions.Transportation.DataValidation.UI.Properties.Resources
                                           .CreatingOutputTables);
                // The network feature class's shape field geometry definition is the starting
                // point for the output spatial reference.
                _networkFC = DynamicFeatureClass.GetNetworkFeatureClass(lrs, network, null);
                int fieldIndex = _networkFC.FindField(_networkFC.ShapeFieldName);
                IGeometryDef geomDef = _networkFC.Fields.get_Field(fieldIndex).GeometryDef;

                //Get routes count and order routes by route id
                int routesCount;
                // routesCount sizes the step progressor, while the sorted id list drives the
                // 500-id batches below.
                var orderedRouteIds = GetRouteIds(_networkFC, lrs, network, out routesCount);
                orderedRouteIds.Sort();

                //Create output spatial reference
                if (!MakeSpatialReference(geomDef, wkid))
                {
                    // Output tables are created only after this step succeeds, and they are built
                    // from _outputGeometryDef.
                    _gpMessages.AddError(0,
                                         ESRI.Solutions.Transportation.DataValidation.UI.Properties.Resources
                                             .CannotCreateSpecifiedWKIDSpatialReference);
                    return false;
                }

                //Create the output tables
                if (!CreateOutputTables(tempWorkspace, _outputGeometryDef))
                {
                    return false;
                }

                // LRM translation records start empty for each export run.
                _lrmTranslationRecords = new List<LrmTranslationRecord>();
                SetupLrmFeatureClasses(lrs, lrmTranslations);
                SetupIndexes(network);

                // Load-only mode is switched on for the four output tables during bulk insertion.
                // It is switched off again at the end of the successful path, before the row
                // counts are read.
                GenericUtils.ChangeLoadOnlyMode(new List<object> { _routeFC, _gapTable, _concurrencyTable,_lrmTranslationTable }, true);

                //Export details and the routes table
                if (!ExportDetails(lrs, network, wkid, precision, lrmTranslations))
                {
                    return false;
                }

                // ComReleaser releases every cursor and buffer registered below when the block
                // exits, on early returns as well. _logFile exposes the open writer to the helpers
                // while the block runs.
                using (var cr = new ComReleaser())
                using (var logFile = new StreamWriter(logFileName))
                {
                    _gpMessages.AddMessage(ESRI.Solutions.Transportation.DataValidation.UI.Properties.Resources
                                               .ExportingRouteData);
                    _logFile = logFile;

                    InitStepProgressor(trackCancel, routesCount, RouteExporter.GPDisplayName);
                    // These insert cursors are buffered (Insert(true)), so rows are held until
                    // Flush is called per batch or the cursor is released. One buffer per table is
                    // reused for every row.
                    var routeInsertCursor = _routeFC.Insert(true);
                    cr.ManageLifetime(routeInsertCursor);
                    var routeFeatureBuffer = _routeFC.CreateFeatureBuffer();
                    cr.ManageLifetime(routeFeatureBuffer);
                    var gapInsertCursor = _gapTable.Insert(true);
                    cr.ManageLifetime(gapInsertCursor);
                    var gapRowBuffer = _gapTable.CreateRowBuffer();
                    cr.ManageLifetime(gapRowBuffer);
                    var concurrencyCursor = _concurrencyTable.Insert(true);
                    cr.ManageLifetime(concurrencyCursor);
                    var concurrencyRowBuffer = _concurrencyTable.CreateRowBuffer();
                    cr.ManageLifetime(concurrencyRowBuffer);
                    var lrmTranslationCursor = _lrmTranslationTable.Insert(true);
                    cr.ManageLifetime(lrmTranslationCursor);
                    var lrmTranslationRowBuffer = _lrmTranslationTable.CreateRowBuffer();
                    cr.ManageLifetime(lrmTranslationRowBuffer);

                    // This is ceiling division into 500-id batches. For example, 1201 ids gives
                    // 1201 / 500 = 2 with remainder 201, so 3 batches; exactly 1000 ids gives 2; 0
                    // ids gives 0, and the loop is skipped.
                    int bufferCount = orderedRouteIds.Count / 500;
                    if (orderedRouteIds.Count % 500 != 0)
                    {
                        bufferCount++;
                    }

                    for (int ctr = 0; ctr < bufferCount; ctr++)
                    {
                        // The batch index and size are passed so each call reads only the ids in
                        // that slice of orderedRouteIds. The loop below then iterates
                        // _networkFeatureCache.
                        ReadRouteData(_networkFC, lrs, network, lrmTranslations, orderedRouteIds, 500, ctr);

                        // A failure reading dominance data for any batch aborts the whole export.
                        if (!ReadDominanceData(lrs, _networkFC, orderedRouteIds, 500, ctr))
                        {
                            return false;
                        }
                        
                        foreach (IFeature srcFeature in _networkFeatureCache)
                        {
                            //Check for cancel button press
                            if (trackCancel != null && !trackCancel.Continue())
                            {
                                // On cancel the method returns true without zipping. Rows already
                                // inserted stay in the temporary geodatabase, and load-only mode
                                // is not switched back.
                                _gpMessages.AddMessage(ESRI.Solutions.Transportation.DataValidation.UI.Properties.Resources.CancelPressed);
                                return true;
                            }

                            // Each feature that passes the time filter is written three ways, in
                            // order: route and gaps, then concurrencies, then LRM translations. A
                            // false result from any helper ends the export.
                            if (FilterNetworkFeatureByTime(srcFeature))
                            {
                                if (!ExportRoutesHelper(routeInsertCursor, routeFeatureBuffer, gapInsertCursor,
                                                        gapRowBuffer, srcFeature, lrs, network, precision))
                                {
                                    return false;
                                }
                                if (!ExportConcurrenciesHelper(concurrencyCursor, concurrencyRowBuffer, srcFeature, network,
                                                               precision, orderedRouteIds))
                                {
                                    return false;
                                }
                                if (!ExportLrmTranslationsHelper(lrmTranslationCursor, lrmTranslationRowBuffer, srcFeature, lrs, 
                                                                 network, lrmTranslations, precision, false))
                                {
                                    return false;
                                }
                            }
                        }
                        // Flushing once per batch writes the buffered rows of all four tables
                        // before the next batch's data is read.
                        routeInsertCursor.Flush();
                        gapInsertCursor.Flush();
                        concurrencyCursor.Flush();
                        lrmTranslationCursor.Flush();
                    }

                    // After every batch, a final concurrency pass writes through the same cursor
                    // and buffer used per feature.
                    if (!ExportAllConcurrenciesHelper(concurrencyCursor, concurrencyRowBuffer, precision))
                    {
                        return false;
                    }

                    // Changes in translated networks are exported only in the two change modes,
                    // and only when at least one translation network was requested. In AllRoutes
                    // mode this step is skipped.
                    if (_exportMode != ExportMode.AllRoutes && !lrmTranslations.IsEmpty())
                    {
                        for (int i = 0; i < lrmTranslations.Count; i++)
                        {
                            if (!ProcessChangesInTranslatedNetwork(trackCancel, lrs, network, lrmTranslations[i], lrmTranslationCursor,
                                                                   lrmTranslationRowBuffer, precision))
                            {
                                return false;
                            }
                        }
                    }
                    
                    GenericUtils.ChangeLoadOnlyMode(new List<object>{_routeFC, _gapTable, _concurrencyTable, _lrmTranslationTable}, false);

                    // Row counts are taken from the tables after load-only mode is turned off.
                    _gpMessages.AddMessage(string.Format(ESRI.Solutions.Transportation.DataValidation.UI.Properties.Resources.ExportedRoutesCount, _routeFC.FeatureCount(null)));
                    _gpMessages.AddMessage(string.Format(ESRI.Solutions.Transportation.DataValidation.UI.Properties.Resources.GapsCount, _gapTable.RowCount(null)));
                    _gpMessages.AddMessage(string.Format(ESRI.Solutions.Transportation.DataValidation.UI.Properties.Resources.ConcurrenciesCount, _concurrencyTable.RowCount(null)));
                    _gpMessages.AddMessage(string.Format(ESRI.Solutions.Transportation.DataValidation.UI.Properties.Resources.LRMTranslationsCount, _lrmTranslationTable.RowCount(null)));
                    _gpMessages.AddMessage(ESRI.Solutions.Transportation.DataValidation.UI.Properties.Resources.DoneExportingData);
                    _gpMessages.AddMessage(" ");
                }

                //Zip up the temporary fgdb
                _gpMessages.AddMessage(string.Format(ESRI.Solutions.Transportation.DataValidation.UI.Properties.Resources.ZippingUpValue,
                                ESRI.Solutions.Transportation.DataValidation.UI.Properties.Resources.Export + ".gdb"));
                // Lock files in the temporary geodatabase folder are left out of the zip.
                var files = Directory.GetFiles(tempWorkspace.PathName).Where(name => !name.EndsWith(".lock"));

                using (ZipFile zip = new ZipFile())
                {
                    foreach (var file in files)
                    {
                        // Every geodatabase file goes into a folder inside the zip named after the
                        // Export resource plus ".gdb".
                        zip.AddFile(file, ESRI.Solutions.Transportation.DataValidation.UI.Properties.Resources.Export + ".gdb");
                    }

                    // The log file is placed at the zip root; the StreamWriter was closed when the
                    // earlier using block ended.
                    zip.AddFile(logFileName, "");
                    zip.Save(exportFile);
                }

                return true;
            }
            catch (Exception ex)
            {
                // The exception is logged and reported as a geoprocessing error, then execution
                // continues to the finally block and the final return false.
                Logger.InfoException(string.Format("ExportRoutes() failed: {0}", ex.Message), ex);
                _gpMessages.AddError(0,
                                     string.Format(
                                         ESRI.Solutions.Transportation.DataValidation.UI.Properties.Resources
                                             .ExportRoutesError, ex.Message));
            }
            finally
            {
                // Only the total is measured here. The other durations are fields that the helpers
                // add to during the run. Formatting uses TimeSpan.Hours, so a span of 1 day 2
                // hours prints "02".
                TimeSpan timeElapsed = TimeSpan.Zero;
                timeElapsed = DateTime.Now - startTime;
                Logger.Debug(string.Format("ExportRoutes(): export routes and gaps: {0}:{1}:{2}",
                                           _routesAndGapsElapsed.Hours.ToString("00"), _routesAndGapsElapsed.Minutes.ToString("00"),
                                           _routesAndGapsElapsed.Seconds.ToString("00")));
                Logger.Debug(string.Format("ExportRoutes(): export concurrencies: {0}:{1}:{2}",
                                           _concurrenciesElapsed.Hours.ToString("00"), _concurrenciesElapsed.Minutes.ToString("00"),
                                           _concurrenciesElapsed.Seconds.ToString("00")));
                Logger.Debug(string.Format("ExportRoutes(): export lrm translations: {0}:{1}:{2}",
                                           _lrmTranslationsElapsed.Hours.ToString("00"), _lrmTranslationsElapsed.Minutes.ToString("00"),
                                           _lrmTranslationsElapsed.Seconds.ToString("00")));
                Logger.Debug(string.Format("ExportRoutes(): caching batches of route data: {0}:{1}:{2}",
                                           _routeDataCachingElapsed.Hours.ToString("00"), _routeDataCachingElapsed.Minutes.ToString("00"),
                                           _routeDataCachingElapsed.Seconds.ToString("00")));
                Logger.Debug(string.Format("ExportRoutes(): export changes in translated network(s): {0}:{1}:{2}",
                                           _translatedNetworkChangesElapsed.Hours.ToString("00"), _translatedNetworkChangesElapsed.Minutes.ToString("00"),
                                           _translatedNetworkChangesElapsed.Seconds.ToString("00")));
                Logger.Debug(string.Format("ExportRoutes(): total time elapsed: {0}:{1}:{2}",
                                           timeElapsed.Hours.ToString("00"), timeElapsed.Minutes.ToString("00"),
                                           timeElapsed.Seconds.ToString("00")));
            }
            return false;
        }

        /// <summary>
        /// Decides whether a cached network feature is exported, based on _exportMode and the
        /// stored times. In the change modes, lifted comparisons against a null _lastInvokedTime
        /// are false. So in SelectChangedRoutes with no last invoked time, only bulk-loaded route
        /// ids pass.
        /// </summary>
        private bool FilterNetworkFeatureByTime(IFeature srcFeature)
        {
            // AllRoutes without an LRS time exports every feature with no date check.
            if (_exportMode == ExportMode.AllRoutes && !_lrsTime.HasValue)
            {
                return true;
            }
            string routeId = srcFeature.Value[_networkRouteIdIndex].ToString();
            DateTime? routeFromDate = srcFeature.Value[_networkFromDateIndex].ToNullableDateTime();
            DateTime? routeToDate = srcFeature.Value[_networkToDateIndex].ToNullableDateTime();
            // AllRoutes with an LRS time keeps a feature only when CompareFromDates against
            // _lrsTime is not 1 and CompareToDates against _lrsTime is 1. The same pair of tests
            // is reused in SelectChangedRoutes.
            if (_exportMode == ExportMode.AllRoutes)
            {
                return GenericUtils.CompareFromDates(routeFromDate, _lrsTime) != 1 && GenericUtils.CompareToDates(routeToDate, _lrsTime) ==1;
            }

            if (_exportMode == ExportMode.SelectChangedRoutes)
            {
                // Bulk-loaded route ids pass in both change modes, whatever their dates.
                if (_bulkLoadedRouteIds.Contains(routeId))
                    return true;

                // A route counts as changed when it has an edit log with a transaction date after
                // _lastInvokedTime and at or before _currentInvocationTime, or when a reassign in
                // that window created it. It then passes if it meets the _lrsTime date test, or if
                // it is entirely retired and its from date still compares as not 1 against
                // _lrsTime.
                if (_editlogCache.Exists(el =>
                    el.RouteId.Equals(routeId) && el.TransactionDate > _lastInvokedTime &&
                    el.TransactionDate <= _currentInvocationTime) || IsRouteCreatedByReassign(routeId))
                {
                    if (GenericUtils.CompareFromDates(routeFromDate, _lrsTime) != 1 && GenericUtils.CompareToDates(routeToDate, _lrsTime) == 1)
                        return true;

                    return IsEntirelyRetiredRoute(routeId, routeToDate) && GenericUtils.CompareFromDates(routeFromDate, _lrsTime) != 1; //Check if fully retired
                }

                // A route whose edits are only at or before _lastInvokedTime passes when its from
                // date compares as 1 against _lastLrsTime, and it also meets both date tests
                // against _lrsTime.
                if (_editlogCache.Exists(el => el.RouteId.Equals(routeId) && el.TransactionDate <= _lastInvokedTime) && 
                    GenericUtils.CompareFromDates(routeFromDate, _lastLrsTime) == 1 && GenericUtils.CompareFromDates(routeFromDate, _lrsTime) != 1 &&
                    GenericUtils.CompareToDates(routeToDate, _lrsTime) == 1)
                    return true;
            }
            else
            {
                // AllChangedRoutes uses an inclusive lower bound (>= _lastInvokedTime) and no
                // upper bound, and it ignores route dates entirely.
                if (_bulkLoadedRouteIds.Contains(routeId))
                    return true;

                return _editlogCache.Exists(el => el.RouteId.Equals(routeId) && el.TransactionDate >= _lastInvokedTime) ||
                    IsRouteCreatedByReassign(routeId);
            }
            // In SelectChangedRoutes, a feature that matches none of the branches above is
            // skipped.
            return false;
        }

        /// <summary>
        /// If a reassign was meant to fully unreassign a reassigned route, the remaining original retained portion would still
        /// show up with below search criteria. Call this method to make sure that we are checking route changes in terms of 
        /// its added, retired, or reassigned portion that is still present, and not based on whether the original route feature
        /// is still in the network fc.
        /// </summary>
        /// <param name="routeId">Route Id to check</param>
        /// <param name="routeToDate">Is the to date present? If so, it's retired.</param>
        /// <returns>True if the route has been entirely retired</returns>
        private bool IsEntirelyRetiredRoute(string routeId, DateTime? routeToDate)
        {
            // Edit logs for the route are checked in cache order, and the first qualifying retire
            // or reassign decides the result. The routeToDate argument is not read here.
            var editList = _editlogCache.FindAll(el => el != null && el.RouteId.Equals(routeId));
            foreach (EditLog editLog in editList)
            {
                if (editLog != null && editLog.RouteEditModel != null)
                {
                    if(editLog.RouteEditModel.RouteEditActivity is RetireRouteInfo)
                    {
                        RetireRouteInfo retireInfo = editLog.RouteEditModel.RouteEditActivity as RetireRouteInfo;
                        // A whole-route retire returns true straight away, whatever the measures.
                        if (retireInfo.IsUseWholeRoute)
                        {
                            return true; //Full retire with no reassign will always have a to date for original
                        }
                        else if (retireInfo.FirstM != retireInfo.RetiredPortion.OldFromMeasure ||
                                 retireInfo.LastM != retireInfo.RetiredPortion.OldToMeasure)
                        {
                            // A retire whose FirstM/LastM differ from the retired portion's old
                            // measures leaves part of the route in place, so scanning continues.
                            // For example, with FirstM 0 and LastM 10 and an old portion of 2 to
                            // 10, the scan moves on.
                            continue; //Only part of the route retired
                        }
                        // A retire that covers the full measure range counts as entirely retired.
                        // For example, FirstM 0 and LastM 10 with an old portion of 0 to 10
                        // returns true.
                        return true; //Partial retire same as full retire success
                    }

                    if (editLog.RouteEditModel.RouteEditActivity is ReassignRouteInfo)
                    {
                        ReassignRouteInfo reassignInfo = editLog.RouteEditModel.RouteEditActivity as ReassignRouteInfo;
                        // A reassign counts only when it moved the whole measure range. A partial
                        // reassign falls through to the next edit log.
                        if (reassignInfo.FirstM == reassignInfo.ReassignedPortion.OldFromMeasure &&
                            reassignInfo.LastM == reassignInfo.ReassignedPortion.OldToMeasure)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Scans every cached edit log for a reassign whose new route id equals routeId. The time
        /// window depends on the mode, and in AllRoutes mode this always returns false.
        /// </summary>
        private bool IsRouteCreatedByReassign(string routeId)
        {
            foreach (EditLog editLog in _editlogCache)
            {
                if (editLog.RouteEditModel != null && editLog.RouteEditModel.RouteEditActivity is ReassignRouteInfo)
                {
                    ReassignRouteInfo reassignInfo = editLog.RouteEditModel.RouteEditActivity as ReassignRouteInfo;
                    if (_exportMode == ExportMode.SelectChangedRoutes)
                    {
                        // This window matches FilterNetworkFeatureByTime for SelectChangedRoutes:
                        // strictly after the last invocation, up to and including the current
                        // database time.
                        if (reassignInfo.NewRouteId.Equals(routeId) && editLog.TransactionDate > _lastInvokedTime && editLog.TransactionDate <= _currentInvocationTime)
                        {
                            return true;
                        }
                    }
                    else if (_exportMode == ExportMode.AllChangedRoutes)
                    {
                        // AllChangedRoutes accepts any reassign at or after the last invocation,
                        // with no upper bound.
                        if (reassignInfo.NewRouteId.Equals(routeId) && editLog.TransactionDate >= _lastInvokedTime)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Writes one details row recording the export parameters, then one network row for the
        /// exported network and one for each translation network. Rows are stored directly rather
        /// than through a buffered cursor. This method always returns true.
        /// </summary>
        private bool ExportDetails(Lrs lrs, Network network, int? wkid, short? precision, List<int> lrmTranslations)
        {
            // Each absent nullable value is written as DBNull so the column stays empty instead of
            // holding a default.
            IRow detailsRow = _detailsTable.CreateRow();

            if (_lrsTime.HasValue)
            {
                detailsRow.set_Value(_detailsLrsTimeIndex, _lrsTime);
            }
            else
            {
                detailsRow.set_Value(_detailsLrsTimeIndex, DBNull.Value);
            }

            if (_lastLrsTime.HasValue)
            {
                detailsRow.set_Value(_detailsLastLrsTimeIndex, _lastLrsTime);
            }
            else
            {
                detailsRow.set_Value(_detailsLastLrsTimeIndex, DBNull.Value);
            }

            detailsRow.set_Value(_detailsInvokedTimeIndex, _currentInvocationTime);

            if (_lastInvokedTime.HasValue)
            {
                detailsRow.set_Value(_detailsLastInvokedTimeIndex, _lastInvokedTime);
            }
            else
            {
                detailsRow.set_Value(_detailsLastInvokedTimeIndex, DBNull.Value);
            }

            if (wkid.HasValue)
            {
                detailsRow.set_Value(_detailsWkidIndex, wkid);
            }
            else
            {
                detailsRow.set_Value(_detailsWkidIndex, DBNull.Value);
            }

            if (precision.HasValue)
            {
                detailsRow.set_Value(_detailsPrecisionIndex, precision);
            }
            else
            {
                detailsRow.set_Value(_detailsPrecisionIndex, DBNull.Value);
            }

            if (lrmTranslations.Count > 0)
            {
                // Translation network ids are stored as one comma-separated string; for example,
                // [3, 5] is stored as "3,5".
                detailsRow.set_Value(_detailsLrmTranslationsIndex, string.Join(",", lrmTranslations.Select(i => i.ToString()).ToArray()));
            }
            else
            {
                detailsRow.set_Value(_detailsLrmTranslationsIndex, DBNull.Value);
            }

            detailsRow.Store();
            // The COM row is released as soon as it is stored, since each row is created for this
            // single write.
            detailsRow.FinalReleaseComObject();

            //Network information
            IRow netRow = _netTable.CreateRow();
            // The exported network's row is written before any translation network rows.
            netRow.set_Value(_netNetworkIdIndex, network.NetworkId);
            netRow.set_Value(_netNetworkNameIndex, network.Name);
            netRow.set_Value(_netNetworkUomIndex, network.UnitsOfMeasure);
            netRow.Store();
            netRow.FinalReleaseComObject();

            foreach (int networkId in lrmTranslations)
            {
                // Translation networks are looked up by id in lrs.Networks, in the order they were
                // requested.
                Network lrmNetwork = lrs.Networks.Find(n => n.NetworkId == networkId);

                netRow = _netTable.CreateRow();
                netRow.set_Value(_netNetworkIdIndex, lrmNetwork.NetworkId);
                netRow.set_Value(_netNetworkNameIndex, lrmNetwork.Name);
                netRow.set_Value(_netNetworkUomIndex, lrmNetwork.UnitsOfMeasure);
                netRow.Store();
                netRow.FinalReleaseComObject();
            }

            return true;
        }

        /// <summary>
        /// Writes one route feature and its gap rows for a single source feature, and adds the
        /// elapsed time to _routesAndGapsElapsed. It returns false only when GetGaps fails.
        /// </summary>
        private bool ExportRoutesHelper(IFeatureCursor routeInsertCursor, IFeatureBuffer routeFeatureBuffer,
                                        ICursor gapInsertCursor,
                                        IRowBuffer gapRowBuffer, IFeature srcFeature, Lrs lrs, Network network, short? precision)
        {
            DateTime startTime = DateTime.Now;
            object m1 = DBNull.Value;
            object m2 = DBNull.Value;
            // ShapeCopy is used so that projecting below changes the copy, not the source
            // feature's geometry.
            IPolyline polyline = srcFeature.ShapeCopy as IPolyline;

            //Calculate the start and end measures if geometry exists
            if (polyline != null && !polyline.IsEmpty)
            {
                var mSegmentation = polyline as IMSegmentation3;
                // Start and end measures are the polyline's minimum and maximum M values. An empty
                // or missing geometry leaves both as DBNull.
                double? m1Value = mSegmentation.MMin;
                double? m2Value = mSegmentation.MMax;

                if (m1Value.HasValue && m2Value.HasValue)
                {
                    // Rounding is applied only when a precision is given and the value is not NaN;
                    // a NaN measure is written unrounded. For example, precision 3 turns 12.34567
                    // into 12.346.
                    if (precision.HasValue && !double.IsNaN(m1Value.Value))
                    {
                        m1 = Math.Round(m1Value.Value, precision.Value);
                    }
                    else
                    {
                        m1 = m1Value;
                    }

                    if (precision.HasValue && !double.IsNaN(m2Value.Value))
                    {
                        m2 = Math.Round(m2Value.Value, precision.Value);
                    }
                    else
                    {
                        m2 = m2Value;
                    }
                }

                // Projection happens after the measures are read, so they come from the source
                // geometry.
                polyline.Project(_outputSR);
            }

            string routeId = srcFeature.Value[_networkRouteIdIndex].ToString();
            DateTime? routeFromDate = srcFeature.Value[_networkFromDateIndex].ToNullableDateTime();
            DateTime? routeToDate = srcFeature.Value[_networkToDateIndex].ToNullableDateTime();
            if (IsEntirelyRetiredRoute(routeId, routeToDate))
            {
                // An entirely retired route is written with a null shape, and that null polyline
                // is also what GetGaps receives.
                polyline = null;
            }

            //Populate the route row buffer and insert it
            routeFeatureBuffer.set_Value(_routeNetworkIdIndex, network.NetworkId);
            routeFeatureBuffer.set_Value(_routeRouteIdIndex, srcFeature.Value[_networkRouteIdIndex]);
            routeFeatureBuffer.set_Value(_routeStartMeasureIndex, m1);
            routeFeatureBuffer.set_Value(_routeEndMeasureIndex, m2);
            routeFeatureBuffer.set_Value(_routeStartDateIndex, srcFeature.Value[_networkFromDateIndex]);
            routeFeatureBuffer.set_Value(_routeEndDateIndex, srcFeature.Value[_networkToDateIndex]);
            routeFeatureBuffer.Shape = polyline;
            routeInsertCursor.InsertFeature(routeFeatureBuffer);

            //Get all the gaps for current route
            List<RouteExporterController.GapInfo> gaps;
            // Gaps are computed for every exported route; a failure here aborts the export.
            if (!GetGaps(polyline, lrs, network, routeId, routeFromDate, routeToDate, out gaps))
            {
                return false;
            }

            //Write the gap out
            foreach (GapInfo gap in gaps)
            {
                gapRowBuffer.set_Value(_gapRouteIdIndex, srcFeature.Value[_networkRouteIdIndex]);
                // Gap measures are rounded to the same precision as the route's start and end
                // measures.
                gapRowBuffer.set_Value(_gapGapStartMeasureIndex,
                                       precision.HasValue
                                           ? Math.Round(gap.StartPoint.M, precision.Value)
                                           : gap.StartPoint.M);
                gapRowBuffer.set_Value(_gapGapEndMeasureIndex,
                                       precision.HasValue ? Math.Round(gap.EndPoint.M, precision.Value) : gap.EndPoint.M);
                gapRowBuffer.set_Value(_gapGapTypeIndex, gap.GapType);
                // Each gap row copies the route's from and to dates.
                gapRowBuffer.set_Value(_gapStartDateIndex, srcFeature.Value[_networkFromDateIndex]);
                gapRowBuffer.set_Value(_gapEndDateIndex, srcFeature.Value[_networkToDateIndex]);
                gapInsertCursor.InsertRow(gapRowBuffer);
            }

            // The time is added to a field that ExportRoutes logs in its finally block.
            _routesAndGapsElapsed = _routesAndGapsElapsed + (DateTime.Now - startTime);
            return true;
        }
    }
}
