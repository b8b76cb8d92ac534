/*
 * Builds time-sliced route geometry and temporal ranges for linear-referenced routes from
 * centerline sequences, calibration points and centerlines read through repositories.
 * ReadRouteProperties must run first: it loads one route's sequences, calibration points and
 * centerlines, builds normalized date ranges, then creates one calibrated polyline per range.
 * GenerateRouteShapesWithOriginalCalibrationPoints reuses those cached lists and ranges, swapping
 * in pre-edit calibration points to build a matching "original" set of shapes. The
 * GetTemporalRanges overloads work without that cache, querying tables or a feature class directly
 * and grouping ranges by route id. GetTemporalDateQueryForDateRange supplies the SQL date-window
 * filter used by the single-route overload.
 */
using System;
// ReSharper disable RedundantUsingDirective
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using NLog;
// ReSharper restore RedundantUsingDirective

namespace ESRI.Solutions.AdvancedLRS.Core
{
    /// <summary>
    /// Holds per-route caches filled by ReadRouteProperties; instances are tied to one network and
    /// one route id, but the GetTemporalRanges overloads accept other route ids as parameters.
    /// </summary>
    public class RouteManager : IDisposable
    {
        /// <summary>
        /// Used only by GenerateRouteShapes to record exceptions that are otherwise swallowed.
        /// </summary>
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        // ReSharper disable once InconsistentNaming
        private const int NumberOfRoutesToCacheInOneLoop = 950;

        /// <summary>
        /// Supplies repositories, table and feature class handles, field names and the workspace
        /// used to pick the SQL date format.
        /// </summary>
        private readonly Lrs _lrs;
        /// <summary>
        /// Its NetworkId restricts every query here, and its field names drive the feature-class
        /// overload of GetTemporalRanges.
        /// </summary>
        private readonly Network _network;

        /// <summary>
        /// Only ReadRouteProperties uses this; the GetTemporalRanges overloads take their route ids
        /// as arguments instead.
        /// </summary>
        private readonly string _routeId;

        /// <summary>
        /// Index-aligned with OriginalRanges: entry n is the route shape for the range at index n,
        /// or null when no centerline sequence covered that range's start.
        /// </summary>
        public List<IPolyline> OriginalRouteShapes { get; private set; }

        /// <summary>
        /// Index-aligned with LatestRanges in the same way as OriginalRouteShapes; stays null if
        /// ReadRouteProperties found no centerline sequences.
        /// </summary>
        public List<IPolyline> LatestRouteShapes { get; private set; }

        /// <summary>
        /// Copy of LatestRanges with the date ranges of the original calibration point versions
        /// merged in.
        /// </summary>
        public List<TemporalRange> OriginalRanges { get; private set; }

        /// <summary>
        /// Normalized centerline-sequence ranges merged with every calibration point range for the
        /// route.
        /// </summary>
        public List<TemporalRange> LatestRanges { get; private set; }

        /// <summary>
        /// The three caches below are filled by ReadRouteProperties and read by the
        /// shape-generation methods; Dispose clears and drops them.
        /// </summary>
        private List<CalibrationPoint> _allCalibrationPoints;
        private List<CenterlineSequence> _allCenterlineSequences;
        private List<Centerline> _allCenterlines;

        /// <summary>
        /// Only stores its arguments; no data is read until ReadRouteProperties is called.
        /// </summary>
        public RouteManager(Lrs lrs, Network network, string routeId)
        {
            _lrs = lrs;
            _network = network;
            _routeId = routeId;
        }

        /// <summary>
        /// Destructor.
        /// </summary> 
        ~RouteManager()
        {
            // Passing false skips the cache cleanup, because only managed lists are held and the
            // finalizer has nothing else to release.
            Dispose(false);
        }
        
        /// <summary>
        ///     Disposes of resources
        /// </summary>
        public void Dispose()
        {
            // Clears the cached lists and then suppresses finalization, so the finalizer will not
            // run a second, redundant pass.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the three cached lists are released; the public shape and range properties are left
        /// as they are.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // release each object here...
                if (_allCalibrationPoints != null)
                {
                    _allCalibrationPoints.Clear();
                    _allCalibrationPoints = null;
                }
                if (_allCenterlineSequences != null)
                {
                    _allCenterlineSequences.Clear();
                    _allCenterlineSequences = null;
                }
                if (_allCenterlines != null)
                {
                    _allCenterlines.Clear();
                    _allCenterlines = null;
                }
            }
        }

        /// <summary>
        /// Sequences and calibration points are always loaded, but when the route has no sequences
        /// the method returns before centerlines, ranges or shapes are built, leaving the Latest
        /// properties unset.
        /// </summary>
        public void ReadRouteProperties()
        {
            // Get all the CSs for that Route.
            var _csRepo = new CenterlineSequenceRepository(_lrs);
            // Filtered by both this network and this route id, so sequences from other networks
            // that share the route id are excluded.
            _allCenterlineSequences = _csRepo.GetMultipleByRouteId(_network.NetworkId, _routeId);

            // Get all the CPs for that Route.
            var _cpRepo = new CalibrationPointRepository(_lrs);
            _allCalibrationPoints = _cpRepo.GetMultipleByRouteId(_network.NetworkId, _routeId);

            // With no sequences there is no geometry to union, so the rest of the work is skipped.
            if (_allCenterlineSequences == null || _allCenterlineSequences.Count == 0)
            {
                return;
            }

            // Get all the RCLs in one call.
            var _cRepo = new CenterlineRepository(_lrs);
            // All centerlines for every sequence are fetched in one call; GenerateRouteShapes
            // later picks the subset for each time slice by roadway id.
            _allCenterlines = _cRepo.GetMultipleByCenterlineSequencesAsList(_allCenterlineSequences);

            // Generate the temporal ranges from the CSs.
            var csRanges = new List<TemporalRange>();
            foreach (var cs in _allCenterlineSequences)
            {
                csRanges.Add(new TemporalRange(cs.FromDate, cs.ToDate));
            }
            // Sequence ranges are normalized before calibration-point ranges are merged in, so the
            // merge works on a clean base list.
            csRanges.NormalizeTemporalRanges();

            // Merge in the temporal ranges from the CPs.
            var cpRanges = new List<TemporalRange>();
            foreach (var cp in _allCalibrationPoints)
            {
                // Null entries in the calibration point list are skipped instead of being turned
                // into ranges.
                if (cp != null)
                {
                    cpRanges.Add(new TemporalRange(cp.FromDate, cp.ToDate));
                }
            }
            // The merged list defines the time slices: a change in either the sequences or the
            // calibration points starts a new slice.
            csRanges.MergeTemporalRanges(cpRanges);

            // Generate the new temporal geometries.
            GenerateRouteShapesWithLatestCalibrationPoints(csRanges);
        }

        /// <summary>
        /// Copies the ranges so that later changes to LatestRanges do not alter the caller's list.
        /// </summary>
        private void GenerateRouteShapesWithLatestCalibrationPoints(List<TemporalRange> inputRanges)
        {
            LatestRanges = inputRanges.Copy();
            LatestRouteShapes = GenerateRouteShapes(LatestRanges, _allCalibrationPoints);
        }

        /// <summary>
        /// Depends on ReadRouteProperties having set LatestRanges and the cached lists. Each delta
        /// removes the current version of a point from a copy of the cache and puts back its
        /// original version, so the cached points themselves are not changed.
        /// </summary>
        public void GenerateRouteShapesWithOriginalCalibrationPoints(List<CalibrationPointDelta> calibrationPointDeltas)
        {
            OriginalRanges = LatestRanges.Copy();
            // Works on a copy so that the cached calibration points, which LatestRouteShapes came
            // from, stay as they are.
            var newCalibrationPoints = _allCalibrationPoints.Copy();
            var cpRanges = new List<TemporalRange>();
            foreach (var deltaCp in calibrationPointDeltas)
            {
                if (deltaCp != null)
                {
                    // Remove the original version.
                    var objectIdToRemove = (deltaCp.OriginalVersion == null) ? deltaCp.NewVersion.ObjectId : deltaCp.OriginalVersion.ObjectId;
                    // When there is no original version the point is newly added, so its new
                    // version is removed and nothing replaces it. Null entries are also removed on
                    // every pass.
                    newCalibrationPoints.RemoveAll(cp => null == cp || cp.ObjectId == objectIdToRemove);

                    // Add original version to new list
                    if (deltaCp.OriginalVersion != null)
                    {
                        newCalibrationPoints.Add(deltaCp.OriginalVersion);

                        // Add original version extents to new list
                        cpRanges.Add(new TemporalRange(deltaCp.OriginalVersion.FromDate, deltaCp.OriginalVersion.ToDate));
                    }
                }
            }
            OriginalRanges.MergeTemporalRanges(cpRanges);

            // The original points are calibrated against the same cached centerline sequences and
            // centerlines as the latest shapes; only the calibration points differ.
            OriginalRouteShapes = GenerateRouteShapes(OriginalRanges, newCalibrationPoints);
        }

        /// <summary>
        /// Returns one entry per input range, in order. For each range it picks the sequences and
        /// calibration points active at the range's start date, unions the matching centerline
        /// shapes, and calibrates the union with those points. On an exception the error is logged
        /// and the shapes built so far are returned, so the list can be shorter than the ranges.
        /// </summary>
        private List<IPolyline> GenerateRouteShapes(List<TemporalRange> inputRanges, List<CalibrationPoint> allCalibrationPoints)
        {
            var result = new List<IPolyline>();
            try
            {
                // A single calibrator instance is reused for every range.
                var calibrator = new RouteCalibrator(_lrs, -1d);
                foreach (var range in inputRanges)
                {
                    // A record is active when FromDate <= start < ToDate, with a null date meaning
                    // open-ended. For example, a sequence from 2010 to 2015 is picked for a range
                    // starting in 2012, but not for one starting in 2015.
                    var css = _allCenterlineSequences.FindAll(cs =>
                                    ((!cs.FromDate.HasValue || cs.FromDate <= range.FromDate) &&
                                     (!cs.ToDate.HasValue || range.FromDate < cs.ToDate)));
                    if (css.Count == 0)
                    {
                        // A null placeholder keeps the result aligned by index with the input
                        // ranges.
                        result.Add(null);
                        continue;
                    }
                    // Uses the same start-date containment test as the sequence filter above,
                    // applied to the calibration points passed in rather than to the cached ones.
                    var cps = allCalibrationPoints.FindAll(cp =>
                                    ((!cp.FromDate.HasValue || cp.FromDate <= range.FromDate) &&
                                     (!cp.ToDate.HasValue || range.FromDate < cp.ToDate)));

                    var cplights = new List<CalibrationPointLight>();
                    foreach (var cp in cps)
                    {
                        // Points with no measure or with a non-point shape cannot calibrate the
                        // route, so they are left out.
                        if (cp.LRMMeasure == null) 
                            continue;

                        var point = cp.Shape as IPoint;
                        if (point == null) 
                            continue;
                        // The point's X, Y and Z and its LRM measure become the M value that the
                        // calibrator uses.
                        cplights.Add(new CalibrationPointLight() { X = point.X, Y = point.Y, M = cp.LRMMeasure.Value , Z = point.Z});
                    }
                    // Keeps non-null centerlines with a non-empty shape whose roadway id matches
                    // one of the active sequences, then unions their polylines in the centerline
                    // feature class's spatial reference.
                    var unionedRouteGeometry = RouteGeometry.UnionPolylinesFast(_allCenterlines.FindAll(
                                    c => (c != null) && (css.Exists(cs =>
                                                                        cs.RoadwayId == c.RoadwayId &&
                                                                        !c.Shape.IsNullOrEmpty())))
                                    .Select(centerline => centerline.Shape).OfType<IPolyline>().ToList(),
                                    (_lrs.CenterlineFeatureClass as IGeoDataset).SpatialReference, true, true);

                    // The cast gives null if the calibrator returns a geometry that is not a
                    // polyline, and that null is added like a gap.
                    var retPolyline = calibrator.CalibrateRouteCustom(unionedRouteGeometry, cplights) as IPolyline;
                    result.Add(retPolyline);
                }
            }
            catch (Exception ex)
            {
                _logger.ErrorException("Error generating shape", ex);
            }
            return result;
        }

        /// <summary>
        /// Runs two queries for one route: sequences, then calibration points, each optionally
        /// limited to records overlapping the startDate to endDate window. Sequence ranges are
        /// normalized and then merged with the point ranges. Null dates become DateTime.MinValue or
        /// MaxValue so that open-ended records cover everything on that side.
        /// </summary>
        public List<TemporalRange> GetTemporalRanges(string routeId, DateTime? startDate, DateTime? endDate)
        {
            // The DBMS type sets how dates are formatted in the SQL date-window clause.
            var dbmsType = (_lrs.FeatureWorkspace as IWorkspace).GetDBMSType();
            // Whether the route id field is a string decides if routeId is quoted in the where
            // clause.
            var needsQuote = _lrs.CenterlineSequenceTable.Fields.IsStringFieldType(_lrs.FieldNames.CenterlineSequence.RouteId);
            var csRepo = new CenterlineSequenceRepository(_lrs);
            IQueryFilter queryFilter = new QueryFilterClass();
            queryFilter.WhereClause = "(" + _lrs.FieldNames.CenterlineSequence.NetworkId + " = " + _network.NetworkId + ")";
            queryFilter.WhereClause += " and (" + _lrs.FieldNames.CenterlineSequence.RouteId + " = " + routeId.Enquote(needsQuote) + ")";
            string sqlWhereClause = GetTemporalDateQueryForDateRange(_lrs.FieldNames.CenterlineSequence.FromDate, _lrs.FieldNames.CenterlineSequence.ToDate, startDate, endDate, dbmsType);
            // An empty clause means neither date was given, so no date condition is added.
            if (!String.IsNullOrEmpty(sqlWhereClause))
            {
                queryFilter.WhereClause += " and " + sqlWhereClause;
            }
            // Results come back ordered by route id and then from date.
            queryFilter.AddOrderByClause(_lrs.CenterlineSequenceTable, 
                _lrs.FieldNames.CenterlineSequence.RouteId + "," + _lrs.FieldNames.CenterlineSequence.FromDate);
            var cList = csRepo.GetMultipleAsList(queryFilter);
            var csranges = new List<TemporalRange>();
            foreach (var cs in cList)
            {
                if (cs.RouteId.IsNullOrWhiteSpace())
                {
                    continue;
                }
                // A null date is treated as open-ended by mapping it to the extreme DateTime
                // value.
                var fromDate = cs.FromDate ?? DateTime.MinValue;
                var toDate = cs.ToDate ?? DateTime.MaxValue;
                // Rows whose start is after their end are skipped and add no range.
                if (fromDate > toDate)
                {
                    continue;
                }
                var range = new TemporalRange(fromDate, toDate);
                csranges.Add(range);
            }
            csranges.NormalizeTemporalRanges();

            var calRepo = new CalibrationPointRepository(_lrs);
            queryFilter = new QueryFilterClass();
            // Recomputed because the calibration point route id field can have a different type
            // from the sequence table's.
            needsQuote = _lrs.CalibrationPointFeatureClass.Fields.IsStringFieldType(_lrs.FieldNames.CalibrationPoint.RouteId);
            queryFilter.WhereClause = "(" + _lrs.FieldNames.CalibrationPoint.NetworkId + " = " + _network.NetworkId + ")";
            queryFilter.WhereClause += " and (" + _lrs.FieldNames.CalibrationPoint.RouteId + " = " + routeId.Enquote(needsQuote) + ")";
            sqlWhereClause = GetTemporalDateQueryForDateRange(_lrs.FieldNames.CalibrationPoint.FromDate, _lrs.FieldNames.CalibrationPoint.ToDate, startDate, endDate, dbmsType);
            if (!String.IsNullOrEmpty(sqlWhereClause))
            {
                queryFilter.WhereClause += " and " + sqlWhereClause;
            }
            // Only the object id, route id and date fields are fetched; shapes and measures are
            // not needed to build ranges.
            queryFilter.SubFields = _lrs.CalibrationPointFeatureClass.OIDFieldName + "," +
                _lrs.FieldNames.CalibrationPoint.RouteId + "," + 
                _lrs.FieldNames.CalibrationPoint.FromDate + "," +
                _lrs.FieldNames.CalibrationPoint.ToDate;
            queryFilter.AddOrderByClause(_lrs.CalibrationPointFeatureClass, 
                _lrs.FieldNames.CalibrationPoint.RouteId + "," + _lrs.FieldNames.CalibrationPoint.FromDate);
            var cpList = calRepo.GetMultipleAsList(queryFilter);
            var cpranges = new List<TemporalRange>();
            foreach (var cp in cpList)
            {
                if (cp.RouteId.IsNullOrWhiteSpace())
                {
                    continue;
                }
                var fromDate = cp.FromDate ?? DateTime.MinValue;
                var toDate = cp.ToDate ?? DateTime.MaxValue;
                if (fromDate > toDate)
                {
                    continue;
                }
                var range = new TemporalRange(fromDate, toDate);
                cpranges.Add(range);
            }

            // Point ranges are merged into the normalized sequence ranges, so both sources can
            // split the route's time slices.
            csranges.MergeTemporalRanges(cpranges);
            Marshal.ReleaseComObject(queryFilter);
            return csranges;
        }

        /// <summary>
        /// Bulk version that returns ranges keyed by route id. An empty routeIds list means every
        /// route in the network. Only routes that have at least one centerline sequence appear in
        /// the result; calibration point ranges for other routes are dropped.
        /// </summary>
        public Dictionary<String, List<TemporalRange>> GetTemporalRanges(List<String> routeIds)
        {
            var result = new Dictionary<string, List<TemporalRange>>();
            // Every query filter is registered with the releaser, so all of them are released when
            // the using block ends.
            using (var comReleaser = new ComReleaser())
            {
                var cList = new List<CenterlineSequence>();
                var csRepo = new CenterlineSequenceRepository(_lrs);
                if (! routeIds.IsEmpty())                   // we know we have a list to use
                {
                    // Route ids are queried in chunks of at most 1000 per IN clause. For 2500 ids
                    // the chunks are 0–1000, 1000–2000 and 2000–2500.
                    for (var i = 0; i < routeIds.Count; i += 1000)
                    {
                        IQueryFilter queryFilter = new QueryFilterClass();
                        comReleaser.ManageLifetime(queryFilter);
                        queryFilter.WhereClause = _lrs.FieldNames.CenterlineSequence.NetworkId + " = " + _network.NetworkId;
                        queryFilter.WhereClause += " AND " +
                            routeIds.BuildSqlInClause(i, Math.Min(i + 1000, routeIds.Count), _lrs.FieldNames.CenterlineSequence.RouteId, _lrs.CenterlineSequenceTable.Fields.IsStringFieldType(_lrs.FieldNames.CenterlineSequence.RouteId));
                        queryFilter.AddOrderByClause(_lrs.CenterlineSequenceTable,
                            _lrs.FieldNames.CenterlineSequence.RouteId + "," +
                            _lrs.FieldNames.CenterlineSequence.FromDate);
                        cList.AddRange(csRepo.GetMultipleAsList(queryFilter));
                    }
                }
                else
                {
                    IQueryFilter queryFilter = new QueryFilterClass();
                    comReleaser.ManageLifetime(queryFilter);
                    queryFilter.WhereClause = _lrs.FieldNames.CenterlineSequence.NetworkId + " = " + _network.NetworkId;
                    queryFilter.AddOrderByClause(_lrs.CenterlineSequenceTable,
                        _lrs.FieldNames.CenterlineSequence.RouteId + "," +
                        _lrs.FieldNames.CenterlineSequence.FromDate);
                    cList = csRepo.GetMultipleAsList(queryFilter);
                }
                // Rows are ordered by route id, so consecutive rows for the same route are
                // appended straight to the current list without a dictionary lookup.
                string currentRouteId = null;
                var temporalRanges = new List<TemporalRange>();
                foreach (var cs in cList)
                {
                    if (cs.RouteId.IsNullOrWhiteSpace())
                    {
                        continue;
                    }
                    var csRouteId = cs.RouteId;
                    var fromDate = cs.FromDate ?? DateTime.MinValue;
                    var toDate = cs.ToDate ?? DateTime.MaxValue;
                    var temporalRange = new TemporalRange(fromDate, toDate);
                    // On a match, temporalRanges is the list already stored in result for this
                    // route, so adding to it updates the dictionary entry.
                    if (csRouteId == currentRouteId)
                    {
                        temporalRanges.Add(temporalRange);
                        continue;
                    }
                    currentRouteId = csRouteId;
                    // Looks up the dictionary when the route changes, so a route whose rows are
                    // not contiguous, for example across chunks, still collects into one list.
                    if (result.TryGetValue(csRouteId, out temporalRanges))
                    {
                        temporalRanges.Add(temporalRange);
                    }
                    else
                    {
                        temporalRanges = new List<TemporalRange> {temporalRange};
                        result.Add(csRouteId, temporalRanges);
                    }
                }
                cList.Clear();
                foreach (var routeIdAndTemporalRanges in result)
                {
                    // Each route's sequence ranges are normalized before point ranges are merged,
                    // the same order the single-route overload uses.
                    routeIdAndTemporalRanges.Value.NormalizeTemporalRanges();
                }

                // Work with the Calibration Point temporal ranges.
                var calRepo = new CalibrationPointRepository(_lrs);
                var cpList = new List<CalibrationPoint>();
                if (! routeIds.IsEmpty())
                {
                    // Computed once outside the loop, unlike the sequence branch, which checks the
                    // field type in each chunk.
                    var stringFieldType = _lrs.CalibrationPointFeatureClass.Fields.IsStringFieldType(_lrs.FieldNames.CalibrationPoint.RouteId);
                    for (var i = 0; i < routeIds.Count; i += 1000)
                    {
                        IQueryFilter queryFilter = new QueryFilterClass();
                        comReleaser.ManageLifetime(queryFilter);
                        queryFilter.WhereClause = _lrs.FieldNames.CalibrationPoint.NetworkId + " = " + _network.NetworkId;
                        queryFilter.WhereClause += " AND " + routeIds.BuildSqlInClause(i, Math.Min(i + 1000, routeIds.Count), _lrs.FieldNames.CalibrationPoint.RouteId, stringFieldType);
                        // Only the object id, route id and date fields are fetched for the points.
                        queryFilter.SubFields = _lrs.CalibrationPointFeatureClass.OIDFieldName + "," +
                            _lrs.FieldNames.CalibrationPoint.RouteId + "," +
                            _lrs.FieldNames.CalibrationPoint.FromDate + "," +
                            _lrs.FieldNames.CalibrationPoint.ToDate;
                        queryFilter.AddOrderByClause(_lrs.CalibrationPointFeatureClass,
                            _lrs.FieldNames.CalibrationPoint.RouteId + "," + _lrs.FieldNames.CalibrationPoint.FromDate);
                        cpList.AddRange(calRepo.GetMultipleAsList(queryFilter));
                    }
                }
                else
                {
                    IQueryFilter queryFilter = new QueryFilterClass();
                    comReleaser.ManageLifetime(queryFilter);
                    queryFilter.WhereClause = _lrs.FieldNames.CalibrationPoint.NetworkId + " = " + _network.NetworkId;
                    queryFilter.SubFields = _lrs.CalibrationPointFeatureClass.OIDFieldName + "," +
                        _lrs.FieldNames.CalibrationPoint.RouteId + "," +
                        _lrs.FieldNames.CalibrationPoint.FromDate + "," +
                        _lrs.FieldNames.CalibrationPoint.ToDate;
                    queryFilter.AddOrderByClause(_lrs.CalibrationPointFeatureClass,
                        _lrs.FieldNames.CalibrationPoint.RouteId + "," + _lrs.FieldNames.CalibrationPoint.FromDate);
                    cpList = calRepo.GetMultipleAsList(queryFilter);
                }
                // The grouping state is reset so the calibration point pass starts without a
                // current route.
                currentRouteId = null;
                temporalRanges = new List<TemporalRange>();
                // Point ranges are grouped in a separate dictionary so that they can be merged,
                // not added, into the normalized sequence ranges.
                var inputTemporalRanges = new Dictionary<string, List<TemporalRange>>();
                foreach (var cp in cpList)
                {
                    if (cp.RouteId.IsNullOrWhiteSpace())
                    {
                        continue;
                    }
                    var routeId = cp.RouteId;
                    var fromDate = cp.FromDate ?? DateTime.MinValue;
                    var toDate = cp.ToDate ?? DateTime.MaxValue;
                    var temporalRange = new TemporalRange(fromDate, toDate);
                    if (routeId == currentRouteId)
                    {
                        temporalRanges.Add(temporalRange);
                        continue;
                    }
                    currentRouteId = routeId;
                    // On a failed lookup the out parameter becomes null, which the else branch
                    // replaces with a new list.
                    if (inputTemporalRanges.TryGetValue(routeId, out temporalRanges))
                    {
                        temporalRanges.Add(temporalRange);
                    }
                    else
                    {
                        temporalRanges = new List<TemporalRange> {temporalRange};
                        inputTemporalRanges.Add(routeId, temporalRanges);
                    }
                }
                cpList.Clear();
                // Iterates only over routes that have sequences, so point ranges for routes
                // missing from result are ignored.
                foreach (var routeIdAndTemporalRanges in result)
                {
                    if (inputTemporalRanges.TryGetValue(routeIdAndTemporalRanges.Key, out temporalRanges))
                    {
                        routeIdAndTemporalRanges.Value.MergeTemporalRanges(temporalRanges);
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Reads ranges straight from a network feature class instead of the sequence and point
        /// tables. A null class or an empty id list returns an empty dictionary. Ids are queried in
        /// batches of NumberOfRoutesToCacheInOneLoop. Unlike the other overloads, null dates are
        /// passed to TemporalRange as they are instead of being mapped to MinValue or MaxValue.
        /// </summary>
        public Dictionary<String, List<TemporalRange>> GetTemporalRanges(IFeatureClass networkFeatureClass, List<String> routeIds)
        {
            var result = new Dictionary<string, List<TemporalRange>>();
            if (networkFeatureClass == null || routeIds.IsEmpty())
            {
                return result;
            }
            var inFieldIndex = networkFeatureClass.Fields.FieldIndex(_network.PersistedFeatureClassRouteIdFieldName);
            var fromDateIdex = networkFeatureClass.Fields.FieldIndex(_network.FromDateFieldName);
            var toDateIdex = networkFeatureClass.Fields.FieldIndex(_network.ToDateFieldName);
            var needsQuote = networkFeatureClass.Fields.IsStringFieldType(_network.PersistedFeatureClassRouteIdFieldName);
            using (var comReleaser = new ComReleaser())
            {
                // Number of batches, rounded up. For example, 2000 ids give ceiling(2000 / 950) =
                // 3 batches of 950, 950 and 100.
                var loopCount = (Math.Ceiling((double) routeIds.Count/NumberOfRoutesToCacheInOneLoop)).ToInt();
                for (var i = 0; i < loopCount; i++)
                {
                    var currentRouteIds = routeIds.Skip(i*NumberOfRoutesToCacheInOneLoop).Take(NumberOfRoutesToCacheInOneLoop).ToList();
                    IQueryFilter queryFilter = new QueryFilterClass();
                    comReleaser.ManageLifetime(queryFilter);
                    // The ids are joined into an IN list, quoted when the route id field is a
                    // string.
                    queryFilter.WhereClause = _network.PersistedFeatureClassRouteIdFieldName + " in (" +
                                              currentRouteIds.AsCommaSeparatedString(0, currentRouteIds.Count, needsQuote, true) + ")";
                    queryFilter.SubFields = _network.PersistedFeatureClassRouteIdFieldName + "," +
                        _network.FromDateFieldName + ", " +
                        _network.ToDateFieldName;
                    // Ordering by route id and then the dates groups each route's rows together
                    // for the loop below.
                    queryFilter.AddOrderByClause(networkFeatureClass,
                    _network.PersistedFeatureClassRouteIdFieldName + "," + 
                        _network.FromDateFieldName + "," +
                        _network.ToDateFieldName);
                    // The cursor is created with recycling on and registered with the releaser, so
                    // it is released when the using block ends.
                    var featureCursor = networkFeatureClass.Search(queryFilter, true);
                    comReleaser.ManageLifetime(featureCursor);
                    IFeature feature;
                    string currentRouteId = null;
                    var temporalRanges = new List<TemporalRange>();
                    while ((feature = featureCursor.NextFeature()) != null)
                    {
                        // Values are read by the field indexes found once before the loop, not
                        // looked up again for each feature.
                        var routeId = feature.get_Value(inFieldIndex).ToNullableString();
                        DateTime? fromDate = feature.get_Value(fromDateIdex).ToNullableDateTime();
                        DateTime? toDate = feature.get_Value(toDateIdex).ToNullableDateTime();
                        if (routeId.IsNullOrWhiteSpace())
                        {
                            continue;
                        }
                        var temporalRange = new TemporalRange(fromDate, toDate);
                        if (routeId == currentRouteId)
                        {
                            temporalRanges.Add(temporalRange);
                            continue;
                        }
                        currentRouteId = routeId;
                        // The dictionary is shared across batches, so a route that shows up in
                        // more than one batch keeps adding to the same list.
                        if (result.TryGetValue(routeId, out temporalRanges))
                        {
                            temporalRanges.Add(temporalRange);
                        }
                        else
                        {
                            temporalRanges = new List<TemporalRange> {temporalRange};
                            result.Add(routeId, temporalRanges);
                        }
                    }
                }
            }
            // Normalization runs only after every batch is read, so each route's full set of
            // ranges is normalized together.
            foreach (var routeIdAndTemporalRange in result)
            {
                routeIdAndTemporalRange.Value.NormalizeTemporalRanges();
            }
            return result;
        }

        /// <summary>
        /// Builds a SQL condition matching records whose validity overlaps the window, with null
        /// field values treated as open-ended. It returns an empty string when both dates are null.
        /// Example with only fromDate: "((TO is null or TO&gt;=d))". With both dates: "((TO is null
        /// or TO&gt;=a) and (FROM is null or FROM&lt;=b))".
        /// </summary>
        public static string GetTemporalDateQueryForDateRange(string fromDateFieldName, string toDateFieldName, DateTime? fromDate, DateTime? toDate, DBMSType dbmsType)
        {
            if (!fromDate.HasValue && !toDate.HasValue)
            {
                return String.Empty;
            }
            // The result always starts with "(", so a length above 1 below means the fromDate part
            // was already added.
            var result = new StringBuilder("(", 256);
            if (fromDate.HasValue)
            {
                result.Append("(" + toDateFieldName + " is null or ");
                // A record that ends on or after the window start can still overlap the window.
                result.Append(toDateFieldName + ">=" + fromDate.Value.FormatDateTime(dbmsType));
                result.Append(")");
            }
            if (toDate.HasValue)
            {
                // " and " is added only when the fromDate part is present, so a toDate-only window
                // gets no leading connector.
                if (result.Length > 1)
                {
                    result.Append(" and ");
                }
                result.Append("(" + fromDateFieldName + " is null or ");
                // A record that starts on or before the window end can still overlap the window;
                // dates are formatted for the given DBMS.
                result.Append(fromDateFieldName + "<=" + toDate.Value.FormatDateTime(dbmsType));
                result.Append(")");
            }
            result.Append(")");
            return result.ToString();
        }
    }
}
