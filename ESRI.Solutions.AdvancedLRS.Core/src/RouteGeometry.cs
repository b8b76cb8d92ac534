using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.ArcGIS.DataSourcesGDB;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.RouteCalibration;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using NLog;

namespace ESRI.Solutions.AdvancedLRS.Core
{
    public class RouteGeometry
    {
        /* Locates a route from it's associated centerline and calibration points.
         * Distances of intermediate calibration points are recalculated to better locate them.
         * 
         * lrs: an initialized lrs object in case the default CenterlineFeatureClass or CalibrationPointsFeatureClass are not available
         * 
         * networkId: the id of the network the route belongs to
         * 
         * routeId: the id of the route
         * 
         * temporalViewDate: the temporal view date for this query
         * 
         * excludedCalibrationPoints: a list of calibration points that should not be retrieved
         * 
         * routeHasSameFromToDates: an indicator, if set to true from and to dates of centerlines will be checked to be identical and on the exact match only this date range will be used to limit calibration points search,
         * 
         * returns: the polyline representing the route or null, if the route does not exist.
         */
        public static IPolyline Locate(Lrs lrs, int networkId, string routeId, DateTime? temporalViewDate = null,
            List<int> excludedCalibrationPoints = null, bool routeHasSameFromToDates = false)
        {
            //Changed to include only valid (temporal view date) centerlines, getting the latest version if there are multiple
            var repo = new CenterlineRepository(lrs) { TemporalViewDate = temporalViewDate };
            var centerlines = repo.GetMultipleByRouteId(networkId, routeId);

            if (centerlines == null)
                return null;

            var centerlineParts = centerlines.Select(obj => obj.Shape as IPolyline).ToList();
            // Null or empty shapes are removed before the union, so they cannot add empty parts.
            centerlineParts.RemoveAll(obj => obj.IsNullOrEmpty());

            var spRef = ((IGeoDataset)lrs.CenterlineFeatureClass).SpatialReference;

            var routePolyline = UnionPolylinesFast(centerlineParts, spRef);

            //handle a fully degenerate loop, an 'onion ring'
            var calPointsNoFilter = new CalibrationPointLightRepository(lrs);
            var calibrationPointsList = calPointsNoFilter.GetMultipleAsList(networkId, routeId, temporalViewDate, excludedCalibrationPoints, routeHasSameFromToDates);
            // The order matters here. The loop's start point is restored first, then the lollipop
            // is oriented by measures, and only then are the measures assigned.
            LollipopUtils.RestoreFromPointLocationForLoopRoute(centerlineParts, calibrationPointsList, ref routePolyline);

            //update polyline if it is a lollipop
            HandleLollipop(ref routePolyline, calibrationPointsList, spRef);

            var routeCalibrator = new RouteCalibrator(lrs);
            return routeCalibrator.CalibrateRouteCustom(routePolyline, calibrationPointsList) as IPolyline;
        }

        /*locate a route from the centerlines and calibration points that are valid in a temporal range
         * 
         * lrs: the lrs
         * 
         * centerlineSequences: a list of initialized centerline sequences which are expected to not overlap in time
         * 
         * centerlines: a list of centerlines that will be cross-referenced via roadwayId
         * 
         * calibrationPoints: a list of calibration points within the date range
         * 
         * temporalRange: the lower and upper date ranges for determining the routeGeometry
         * note that this code could all be done in a single query, but code was done this way for easier unit testing
         * 
         * returns: the route's polyline or null if no centerlines are found
         */
        public static IPolyline Locate(Lrs lrs, List<CenterlineSequence> centerlineSequences, List<Centerline> centerlines, List<CalibrationPoint> calibrationPoints, TemporalRange temporalRange)
        {
            //determine the temporal view date
            bool isCenterlineUpdate = (temporalRange.FromDate != DateTime.MinValue && temporalRange.ToDate != DateTime.MaxValue && temporalRange.FromDate == temporalRange.ToDate);
            DateTime? tvd = null;
            if (temporalRange.FromDate != DateTime.MinValue && temporalRange.FromDate != DateTime.MaxValue)
                tvd = temporalRange.FromDate;
            else if (temporalRange.ToDate != DateTime.MinValue && temporalRange.ToDate != DateTime.MaxValue)
                tvd = temporalRange.ToDate.AddSeconds(-5); //there is a bug with ToDate, where we need to subtract 5 seconds

            //filter by date range
            var list = new List<CenterlineSequence>(centerlineSequences);
            if (isCenterlineUpdate)
            {
                //remove records starting at the temporal view date
                if (tvd.HasValue)
                    list.RemoveAll(cs => cs.FromDate.HasValue && cs.FromDate == tvd && (cs.ToDate == null || cs.ToDate > tvd));
            }
            else
            {
                //eliminate deleted records
                list.RemoveAll(cs => cs.FromDate.HasValue && cs.ToDate.HasValue && cs.FromDate == cs.ToDate);
                //remove records outside the temporal range
                list.RemoveAll(cs => !new TemporalRange(cs.FromDate, cs.ToDate).Intersects(temporalRange));
            }

            // Sequences pick the valid roadway ids. Centerlines without a roadway id can never be
            // selected.
            var centerlineIdsTVD = list.Where(cs => cs.RoadwayId.HasValue).Select(cs => cs.RoadwayId.Value).ToHashSet();
            var centerlineListTVD = centerlines.Where(c => c.RoadwayId.HasValue && centerlineIdsTVD.Contains(c.RoadwayId.Value)).ToList();

            if (centerlineListTVD.IsEmpty())
                return null;

            var centerlineParts = centerlineListTVD.Select(obj => obj.Shape as IPolyline).ToList();
            centerlineParts.RemoveAll(obj => obj.IsNullOrEmpty());

            var spRef = ((IGeoDataset)lrs.CenterlineFeatureClass).SpatialReference;

            var routePolyline = UnionPolylinesFast(centerlineParts, spRef);

            //filter the calibration points list
            var list2 = new List<CalibrationPoint>(calibrationPoints);
            if (isCenterlineUpdate)
            {
                //remove records starting at the temporal view date
                if (tvd.HasValue)
                    list2.RemoveAll(cp => cp.FromDate.HasValue && cp.FromDate == tvd && (cp.ToDate == null || cp.ToDate > tvd));
            }
            else
            {
                //eliminate deleted records
                list2.RemoveAll(cp => cp.FromDate.HasValue && cp.ToDate.HasValue && cp.FromDate == cp.ToDate);
                //remove records outside the temporal range
                list2.RemoveAll(cp => !new TemporalRange(cp.FromDate, cp.ToDate).Intersects(temporalRange));
            }
            // Calibration points with no point shape or no measure cannot be used for calibration
            // and are dropped.
            var calibrationPointListTVD = list2.Where(calibrationPoint => calibrationPoint != null)
                .Select(calibrationPoint => new { calibrationPoint, point = calibrationPoint.Shape as IPoint })
                .Select(a => new { a, a.calibrationPoint.LRMMeasure })
                .Where(a => a.a.point != null && a.LRMMeasure.HasValue)
                .Select(a => new CalibrationPointLight { X = a.a.point.X, Y = a.a.point.Y, M = a.LRMMeasure.Value, Z = a.a.point.Z })
                .ToList();

            LollipopUtils.RestoreFromPointLocationForLoopRoute(centerlineParts, calibrationPointListTVD, ref routePolyline);

            //update polyline if it is a lollipop
            HandleLollipop(ref routePolyline, calibrationPointListTVD, spRef);

            var routeCalibrator = new RouteCalibrator(lrs);
            return routeCalibrator.CalibrateRouteCustom(routePolyline, calibrationPointListTVD) as IPolyline;
        }

        /// <summary>
        /// query the first route shape or null, if not found
        /// </summary>
        public static IPolyline QueryRouteShape(Lrs lrs, Network network, string routeId, DateTime? tvd, IFeatureClass networkFeatureClass = null)
        {
            var lines = QueryRouteShapes(lrs, network, routeId, tvd, networkFeatureClass);
            return !lines.IsEmpty() ? lines[0] : null;
        }

        /// <summary>
        /// query the route's polylines or null, if the route id is empty
        /// </summary>
        /// <param name="lrs">lrs service</param>
        public static List<IPolyline> QueryRouteShapes(Lrs lrs, Network network, string routeId, DateTime? tvd, IFeatureClass networkFeatureClass = null)
        {
            if (String.IsNullOrEmpty(routeId))
                return null;

            // Single quotes are escaped because the id is placed directly into the SQL where
            // clause.
            routeId = routeId.EscapeSingleQuotes();

            using (var helper = new ComReleaser())
            {
                if (networkFeatureClass == null)
                    networkFeatureClass = DynamicFeatureClass.GetNetworkFeatureClass(lrs, network);

                var isRouteIdString = networkFeatureClass.Fields.IsStringFieldType(network.PersistedFeatureClassRouteIdFieldName);

                var queryFilter = new QueryFilter();
                helper.ManageLifetime(queryFilter);

                // The id is quoted only when the route id field is a string field.
                queryFilter.WhereClause = network.PersistedFeatureClassRouteIdFieldName + "=" + routeId.Enquote(isRouteIdString);

                var temporalViewDateImplementation = new TemporalViewDateImplementation(network.FromDateFieldName,
                    network.ToDateFieldName, tvd, lrs.FeatureWorkspace as IWorkspace);
                temporalViewDateImplementation.AddTemporalFilter(queryFilter, false);

                // The cursor is a recycling cursor, so each feature object is reused. ShapeCopy
                // keeps each line independent of the next NextFeature call.
                var featureCursor = networkFeatureClass.Search(queryFilter, true);
                helper.ManageLifetime(featureCursor);

                IFeature feature;
                var lines = new List<IPolyline>();
                while ((feature = featureCursor.NextFeature()) != null)
                {
                    if (feature.Shape != null && (!feature.Shape.IsEmpty))
                    {
                        lines.Add(feature.ShapeCopy as IPolyline);//use IPolyline here to support in-memory layers in tests
                    }
                }
                return lines;
            }
        }

        public static IPolyline Locate(Lrs lrs, int networkId, string routeId, Dictionary<int, CalibrationPoint> oldCalibrationPoints = null, HashSet<int> excludedCalibrationPoints = null, DateTime? temporalViewDate = null, bool routeHasSameFromToDates = false)
        {
            if (string.IsNullOrEmpty(routeId) || lrs == null)
                return null;

            //Changed to include only valid (temporal view date) centerlines, getting the latest version if there are multiple
            var repo = new CenterlineRepository(lrs) { TemporalViewDate = temporalViewDate };
            var centerlines = repo.GetMultipleByRouteId(networkId, routeId);

            if (centerlines == null)
                return null;

            var centerlineParts = centerlines.Select(obj => obj.Shape as IPolyline).ToList();
            centerlineParts.RemoveAll(obj => obj.IsNullOrEmpty());

            var spRef = ((IGeoDataset)lrs.CenterlineFeatureClass).SpatialReference;

            var routePolyline = UnionPolylinesFast(centerlineParts, spRef);

            if (routePolyline == null || routePolyline.IsEmpty)
            {
                return routePolyline;
            }

            // All calibration points of the route are read (100 is the minimum processing time).
            var calibrationPoints = new CalibrationPointRepository(lrs) { TemporalViewDate = temporalViewDate }
                        .GetMultipleByRouteId(networkId, routeId, minimumProcessingTime: 100, routeHasSameFromToDates: routeHasSameFromToDates);

            if (calibrationPoints == null)
                calibrationPoints = new List<CalibrationPoint>();

            if (excludedCalibrationPoints != null)
                calibrationPoints.RemoveAll(cp => excludedCalibrationPoints.Contains(cp.ObjectId));

            if (oldCalibrationPoints != null)
            {
                var routeCPs = oldCalibrationPoints.Values.ToList();
                routeCPs = routeCPs.FindAll(cp => cp.NetworkId == networkId && cp.RouteId == routeId);
                if (temporalViewDate.HasValue)
                {
                    var tvd = temporalViewDate.Value;
                    // Old points are valid on a half-open interval. They count from their from
                    // date up to, but not including, their to date. A missing date is unbounded.
                    routeCPs = routeCPs.FindAll(cp => (!cp.FromDate.HasValue || cp.FromDate.Value <= tvd) && (!cp.ToDate.HasValue || tvd < cp.ToDate.Value));
                }
                if (routeCPs.Count > 0)
                {
                    // Old points replace stored ones with the same ObjectId instead of being added
                    // as duplicates.
                    calibrationPoints.RemoveAll(cp => routeCPs.Exists(cp2 => cp2.ObjectId == cp.ObjectId));
                    calibrationPoints.AddRange(routeCPs);
                }
            }

            // With fewer than two calibration points no slope exists, so the union is returned
            // without measures assigned.
            if (calibrationPoints.Count < 2)
            {
                return routePolyline;
            }

            var calPointsLight = new List<CalibrationPointLight>();

            foreach (var calibrationPoint in calibrationPoints)
            {
                if (calibrationPoint == null)
                {
                    continue;
                }

                if (!calibrationPoint.LRMMeasure.HasValue)
                {
                    //calibration point has no measure
                    continue;
                }

                var calibrationPointShape = calibrationPoint.Shape as IPoint;
                if (calibrationPointShape == null || calibrationPointShape.IsEmpty)
                    continue;
                calPointsLight.Add(new CalibrationPointLight
                {
                    X = calibrationPointShape.X,
                    Y = calibrationPointShape.Y,
                    M = calibrationPoint.LRMMeasure.Value,
                    Z = calibrationPointShape.Z
                });
            }
            LollipopUtils.RestoreFromPointLocationForLoopRoute(centerlineParts, calPointsLight, ref routePolyline);

            //update polyline if it is a lollipop
            HandleLollipop(ref routePolyline, calPointsLight, spRef);

            var routeCalibrator = new RouteCalibrator(lrs);
            return routeCalibrator.CalibrateRouteCustom(routePolyline, calPointsLight) as IPolyline;
        }

        /// <summary>
        /// Combines the given polylines into a single polyline by a topological union.
        /// Returns null if there are no valid polylines or no spatial reference could be determined.
        /// </summary>
        public static IPolyline Union(List<IPolyline> centerlineGeometries, ISpatialReference spatialReference = null)
        {
            if (centerlineGeometries.IsEmpty()) return null;

            if (spatialReference == null)
                foreach (
                    var centerlinePolyline in
                        centerlineGeometries.Where(centerlinePolyline => centerlinePolyline?.SpatialReference != null))
                {
                    spatialReference = centerlinePolyline.SpatialReference;
                    break;
                }

            // ConstructUnion needs a spatial reference. Without one from the argument or any
            // input, no union is attempted.
            if (spatialReference == null) return null;

            IGeometry geometryBag = new GeometryBag();
            geometryBag.SpatialReference = spatialReference; //must be before AddGeometry call
            var geometryCollection = (IGeometryCollection)geometryBag;

            for (var i = 0; i < centerlineGeometries.Count; i++)
            {
                var currentPolyline = centerlineGeometries[i];
                if (currentPolyline != null && !currentPolyline.IsEmpty)
                    geometryCollection.AddGeometry(currentPolyline, Type.Missing, Type.Missing);
            }

            //no valid centerline geometries in the collection
            if (geometryCollection.GeometryCount == 0) return null;

            var polylineConstructor = new PolylineClass();
            ((ITopologicalOperator2)polylineConstructor).ConstructUnion(geometryBag as IEnumGeometry);

            return polylineConstructor;
        }

        /// <summary>
        /// A simple, fast function to union polylines into a single one.
        /// Consider it has a low level of precission in terms of building the final ploy-line.
        /// It is especially suitable for the following use cases:
        /// 1) Building a composite route from a centerline dataset - approximately 30 times faster than conventional way of unioning.
        /// 2) Locating a route based on a centerline dataset and calibration points - approximately 10 times faster, but it does not build its vertices
        /// in a proper order, so the next step is calibrating a route's geometry.
        /// Parameters:
        /// isSimplify (additional parameter): speeds up the function dramatically (approximately 3x) by simplifying a line after it's built with a very low tolerance;
        ///            also improves the resulting geometry, by attempt to fix the poly-line 'lollipops' that are caused by ultra-small corners.
        /// planarSimplify(additional parameter), isSimplify == true: if set to true, subsequent calls to Feature.Shape or related
        /// methods will return an unsimplified version of the linear feature based on the current calculated (or already loaded) M-values based
        /// planar measurements. If set to false, subsequent calls to Feature.Shape or related methods
        /// will return an unsimplified version of the linear feature having calculated or retrieved true line measurement
        /// m-values (based on the datasource storage precision).
        /// </summary>
        public static IPolyline UnionPolylinesFast(List<IPolyline> polylines, ISpatialReference spatialReference = null, bool isSimplify = true, bool planarSimplify = true)
        {
            if (polylines == null || polylines.Count == 0)
                return null;

            IPolyline outputPolyline;
            IPolyline selfClosingLoopPolyline;

            //handle the special case of a self-closing loop (IPath.IsClosed is true)
            if (polylines.Count == 1 && LollipopUtils.IsSelfclosingLoop(polylines[0], out selfClosingLoopPolyline))
            {
                outputPolyline = selfClosingLoopPolyline;
                return outputPolyline;
            }

            //validate whether a polyline is single, to handle its 'lollipop' if we want to simplify it
            if (polylines.Count == 1)
            {
                // The input is cloned so that Simplify and the part reordering do not change the
                // caller's geometry.
                outputPolyline = polylines[0].Clone();
                if (outputPolyline.SpatialReference == null && spatialReference != null)
                    outputPolyline.SpatialReference = spatialReference;

                if (isSimplify)
                    outputPolyline.Simplify(planarSimplify, false);

                FixLollipopPartOrder(ref outputPolyline);
                return outputPolyline;
            }

            //just union individual geometries
            outputPolyline = new PolylineClass();
            if (spatialReference != null)
                outputPolyline.SpatialReference = spatialReference;

            var initialPolylineFromList = polylines.FirstOrDefault(p => p != null);
            if (initialPolylineFromList != null)
            {
                (outputPolyline as IMAware).MAware = (initialPolylineFromList as IMAware).MAware;
                (outputPolyline as IZAware).ZAware = (initialPolylineFromList as IZAware).ZAware;
            }

            IGeometryCollection inputPolylineGeometryCollection = outputPolyline as IGeometryCollection;
            foreach (var localPolyline in polylines)
            {
                if (localPolyline == null)
                    continue;

                // Each input is cloned before its parts are added, so the inputs are not
                // reparented into the output.
                IGeometryCollection localPolylineGeometryCollection = localPolyline.Clone() as IGeometryCollection;

                if (localPolylineGeometryCollection != null)
                {
                    inputPolylineGeometryCollection.AddGeometryCollection(localPolylineGeometryCollection);

                    if (outputPolyline.SpatialReference == null && localPolyline.SpatialReference != null)
                        outputPolyline.SpatialReference = localPolyline.SpatialReference;
                }
            }

            //let's inform the polyline about the recent changes
            inputPolylineGeometryCollection.GeometriesChanged();

            if (isSimplify)//speeds up dramatically, because the polyline's geometry becomes smaller and curves' handling is faster
                //a big portion of the following function is skipped in case of the simplified geometry
                outputPolyline.Simplify(planarSimplify, false);

            FixLollipopPartOrder(ref outputPolyline);
            return outputPolyline;
        }

        private static void FixLollipopPartOrder(ref IPolyline polyline)
        {
            var pathCollection = polyline as IGeometryCollection;
            if (pathCollection == null || pathCollection.GeometryCount != 2)
                return;

            // This only runs for exactly two parts. When the loop comes first and ends where the
            // stem ends, the loop is moved behind the stem.
            if ((pathCollection.Geometry[0] as IPath).IsClosed)
            {
                if ((pathCollection.Geometry[0] as IPath).ToPoint.TouchesPoint((pathCollection.Geometry[1] as IPath).ToPoint))
                {
                    object obj = Type.Missing;
                    pathCollection.AddGeometry(pathCollection.Geometry[0], ref obj, ref obj);
                    pathCollection.RemoveGeometries(0, 1);
                }
            }
            else if ((pathCollection.Geometry[pathCollection.GeometryCount - 1] as IPath).IsClosed && (pathCollection.Geometry[pathCollection.GeometryCount - 1] as IPath).FromPoint.TouchesPoint((pathCollection.Geometry[pathCollection.GeometryCount - 2] as IPath).FromPoint))
            {
                pathCollection.InsertGeometries(0, 1, pathCollection.Geometry[pathCollection.GeometryCount - 1]);
                pathCollection.RemoveGeometries(pathCollection.GeometryCount - 1, 1);
            }
        }

        /// <summary>
        /// Orients the parts of a poly-line 'lollipop' according to the measures of its calibration points.
        /// Only helpful for loop routes.
        /// </summary>
        /// <param name="routePolyline"></param>
        /// <param name="calibrationPoints">list of calibration points of the route</param>
        /// <param name="spatialReference"></param>
        internal static void HandleLollipop(ref IPolyline routePolyline, List<CalibrationPointLight> calibrationPoints,
            ISpatialReference spatialReference)
        {
            // At least four calibration points are needed to orient both the stem and the loop of
            // a lollipop.
            if (calibrationPoints == null || calibrationPoints.Count < 4)
                return;

            IPolyline selfClosingLoopPolyline, biggestPart;
            var isInputPolylineClosed = false;
            //if the routePolyline is a 'lollipop' or a single self-closing loop
            if (!LollipopUtils.IsLollipop(routePolyline, out selfClosingLoopPolyline,
                    out biggestPart, out isInputPolylineClosed))
                return;

            //if we have 2 parts
            var primaryPolyline = isInputPolylineClosed ? biggestPart : selfClosingLoopPolyline;
            var adjacentSecondaryPolyline = isInputPolylineClosed ? selfClosingLoopPolyline : biggestPart;
            var is3DPolyline = routePolyline.Supports3D();

            // A clone keeps the spatial reference of the route, so TouchesPoint compares in the
            // same units. Only X and Y are updated.
            var tempPoint = adjacentSecondaryPolyline.FromPoint.Clone();

            //get minimal measure (adjacent polyline part) and maximal measure 
            CalibrationPointLight lastPointFromOneAdjacentPolyline = null;
            CalibrationPointLight lastPointFromAnotherAdjacentPolyline = null;

            var minCalibrationPointMeasure = calibrationPoints[0].M;
            var maxCalibrationPointMeasure = calibrationPoints[0].M;
            foreach (var curCp in calibrationPoints)
            {
                minCalibrationPointMeasure = Math.Min(minCalibrationPointMeasure, curCp.M);
                maxCalibrationPointMeasure = Math.Max(maxCalibrationPointMeasure, curCp.M);

                tempPoint.PutCoords(curCp.X, curCp.Y);
                if (tempPoint.TouchesPoint(adjacentSecondaryPolyline.FromPoint))
                {
                    // At the secondary part's start, the highest measure is kept. At its end, the
                    // lowest is kept, which catches points that sit on a junction shared by both
                    // parts.
                    if (lastPointFromOneAdjacentPolyline == null || lastPointFromOneAdjacentPolyline.M < curCp.M)
                        lastPointFromOneAdjacentPolyline = curCp;
                }

                if (tempPoint.TouchesPoint(adjacentSecondaryPolyline.ToPoint))
                {
                    if (lastPointFromAnotherAdjacentPolyline == null ||
                        lastPointFromAnotherAdjacentPolyline.M > curCp.M)
                        lastPointFromAnotherAdjacentPolyline = curCp;
                }
            }

            //reverse the direction of the adjacent polyline
            if ((lastPointFromAnotherAdjacentPolyline != null &&
                 lastPointFromAnotherAdjacentPolyline.M == minCalibrationPointMeasure) ||
                (lastPointFromOneAdjacentPolyline != null &&
                 lastPointFromOneAdjacentPolyline.M == maxCalibrationPointMeasure))
            {
                // After reversal the stem comes first, so the loop's start is matched below by its
                // highest measure.
                isInputPolylineClosed = true;
                adjacentSecondaryPolyline.ReverseOrientation();
                routePolyline = UnionPolylinesFast(new List<IPolyline>(){adjacentSecondaryPolyline, primaryPolyline}, spatialReference);
            }

            //get the intermediate points of the loop
            LollipopUtils.GetIntermediatePointsForSelfclosingLoop(primaryPolyline, is3DPolyline, out var intermediatePoint1, out var intermediatePoint2,
            out var primaryPolylineLength, out var originalPrimaryPolylineLength, out var aArcLength);
            if (intermediatePoint1 == null || intermediatePoint2 == null)
                return;

            // to process the points properly, we should collect the info about
            // the first point of the loop and the calibration points at the intermediate points
            CalibrationPointLight firstCalPoint = null, middleCalPoint1 = null, middleCalPoint2 = null;
            tempPoint = primaryPolyline.FromPoint.Clone();//use the initial point
            foreach (var calPoint in calibrationPoints)
            {
                tempPoint.PutCoords(calPoint.X, calPoint.Y);
                if (tempPoint.TouchesPoint(primaryPolyline.FromPoint))
                {//first point of the polyline
                    // On a loop, start and end share one point with two measures. The larger is
                    // taken when the stem leads into the loop, and the smaller otherwise.
                    if (firstCalPoint == null ||
                        (isInputPolylineClosed && firstCalPoint.M < calPoint.M || !isInputPolylineClosed && firstCalPoint.M > calPoint.M))
                        firstCalPoint = calPoint;
                }

                // Only an exact touch at the intermediate points counts. Without a calibration
                // point at both of them, the loop's direction cannot be decided.
                if (middleCalPoint1 == null && tempPoint.TouchesPoint(intermediatePoint1))//naive calculation
                    middleCalPoint1 = calPoint;
                if (middleCalPoint2 == null && tempPoint.TouchesPoint(intermediatePoint2))
                    middleCalPoint2 = calPoint;
            }
            if (firstCalPoint == null || middleCalPoint1 == null || middleCalPoint2 == null)
                return;

            //reverse the direction of the loop
            if (middleCalPoint1.M > middleCalPoint2.M)
            {
                primaryPolyline.ReverseOrientation();
                var polylinesToUnion = new List<IPolyline>() { primaryPolyline };
                // The stem is put back on the same side of the loop as before the reversal.
                polylinesToUnion.Insert(isInputPolylineClosed ? 0 : 1, adjacentSecondaryPolyline);
                routePolyline = UnionPolylinesFast(polylinesToUnion, spatialReference);
            }
        }

        public static IPolyline UnionPolylinesFastNoCloning(List<IPolyline> polylines, ISpatialReference spatialReference = null, bool isSimplify = true, bool planarSimplify = true)
        {
            // Parts are added without Clone, and FixLollipopPartOrder is not applied here.
            if (polylines.IsEmpty() || polylines.All(pl => pl.IsNullOrEmpty()))
                return null;

            //just union individual geometries
            IPolyline outputPolyline = new PolylineClass();
            if (spatialReference != null)
                outputPolyline.SpatialReference = spatialReference;

            var initialPolylineFromList = polylines.FirstOrDefault(p => p != null);
            if (initialPolylineFromList != null)
            {
                (outputPolyline as IMAware).MAware = (initialPolylineFromList as IMAware).MAware;
                (outputPolyline as IZAware).ZAware = (initialPolylineFromList as IZAware).ZAware;
            }

            var inputPolylineGeometryCollection = outputPolyline as IGeometryCollection;
            foreach (var localPolyline in polylines)
            {
                if (localPolyline == null)
                    continue;

                var localPolylineGeometryCollection = localPolyline as IGeometryCollection;

                if (localPolylineGeometryCollection != null)
                {
                    inputPolylineGeometryCollection.AddGeometryCollection(localPolylineGeometryCollection);

                    if (outputPolyline.SpatialReference == null && localPolyline.SpatialReference != null)
                        outputPolyline.SpatialReference = localPolyline.SpatialReference;
                }
            }

            if (isSimplify)//speeds up dramatically, because the polyline's geometry becomes smaller and curves' handling is faster
                //a big portion of the following function is skipped in case of the simplified geometry
                outputPolyline.Simplify(planarSimplify, false);

            return outputPolyline;
        }

        public static IPolyline UnionPolylines(List<IPolyline> polylines, ISpatialReference spatialReference = null, bool isSimplify = false)
        {
            if (polylines == null || polylines.Count == 0) return null;
            // A single input is returned as a clone without being simplified, even when isSimplify
            // is set.
            if (polylines.Count == 1) return polylines[0].Clone();

            //parts count
            var numberOfParts = polylines.Count;

            var allPoints = new List<WKSPoint[]>(numberOfParts);

            //collect part points, count points, get spatial reference and m,z-aware flags
            CreateListOfParts(polylines, ref allPoints, ref spatialReference);

            // M and Z awareness are taken from the first input only.
            var mAware = false;
            if (polylines[0] is IMAware)
                mAware = (polylines[0] as IMAware).MAware;

            var zAware = false;
            if (polylines[0] is IZAware)
                zAware = (polylines[0] as IZAware).ZAware;

            numberOfParts = allPoints.Count;

            var connectedSegments = new int[numberOfParts,2];

            // first, perform a pairwise comparison to see which pieces have N different connections:
            // 0 connections implies an island piece that may be degnerate (possibly a point)
            // 1 connection implies the tip of a dangling end
            // 2 connections implies that the piece is connected on both ends
            // 3+ connections implies a snarl where several pieces are connected here

            //numberOfParts*numberOfParts/2
            for (var i = 0; i < numberOfParts; i++)
            {
                var currentArray = allPoints[i];
                var currentXFrom = currentArray[0].X;
                var currentYFrom = currentArray[0].Y;

                var currentXTo = currentArray[currentArray.Length - 1].X;
                var currentYTo = currentArray[currentArray.Length - 1].Y;

                // handling the closed part case
                if (currentXFrom == currentXTo && currentYFrom == currentYTo)
                {
                    // A closed part counts each of its ends once against itself. A ring therefore
                    // never looks like a dangling end that could be chained.
                    connectedSegments[i, 0] += 1;
                    connectedSegments[i, 1] += 1;
                }

                //i+1 to numberOfParts
                for (var j = i + 1; j < numberOfParts; j++)
                {
                    var nextArray = allPoints[j];

                    var otherXFrom = nextArray[0].X;
                    var otherYFrom = nextArray[0].Y;

                    var otherXTo = nextArray[nextArray.Length - 1].X;
                    var otherYTo = nextArray[nextArray.Length - 1].Y;

                    // Endpoints are compared for exact coordinate equality with no tolerance.
                    // Pieces that miss by any amount are not joined.
                    if (currentXFrom == otherXFrom && currentYFrom == otherYFrom)
                    {
                        connectedSegments[i, 0] += 1;
                        connectedSegments[j, 0] += 1;
                    }

                    if (currentXFrom == otherXTo && currentYFrom == otherYTo)
                    {
                        connectedSegments[i, 0] += 1;
                        connectedSegments[j, 1] += 1;
                    }

                    if (currentXTo == otherXFrom && currentYTo == otherYFrom)
                    {
                        connectedSegments[i, 1] += 1;
                        connectedSegments[j, 0] += 1;
                    }

                    if (currentXTo == otherXTo && currentYTo == otherYTo)
                    {
                        connectedSegments[i, 1] += 1;
                        connectedSegments[j, 1] += 1;
                    }

                }
            }

            var index = 0;
            while (index < numberOfParts - 1)
            {
                var concatenatedOne = false;
                // Only ends with exactly one connection are merged. Ends at junctions of three or
                // more pieces, or loose ends, stay as part boundaries, so a branching network
                // comes back as several parts.
                if (connectedSegments[index, 0] == 1 || connectedSegments[index, 1] == 1)
                {
                    var currentArray = allPoints[index];
                    var currentXStart = currentArray[0].X;
                    var currentYStart = currentArray[0].Y;

                    var currentXEnd = currentArray[currentArray.Length - 1].X;
                    var currentYEnd = currentArray[currentArray.Length - 1].Y;

                    for (var i = index + 1; i < numberOfParts; i++)
                    {
                        var nextArray = allPoints[i];
                        var nextXStart = nextArray[0].X;
                        var nextYStart = nextArray[0].Y;
                        var nextXEnd = nextArray[nextArray.Length - 1].X;
                        var nextYEnd = nextArray[nextArray.Length - 1].Y;

                        if (connectedSegments[index, 1] == 1)
                        {
                            if (connectedSegments[i, 0] == 1 && currentXEnd == nextXStart && currentYEnd == nextYStart)
                            {
                                ConcatenatePointArrays(ref currentArray, ref nextArray);

                                allPoints[index] = currentArray;
                                allPoints.RemoveAt(i);
                                concatenatedOne = true;

                                // The merged piece's free end is now the far end of the appended
                                // piece, so it takes that end's connection count.
                                connectedSegments[index, 1] = connectedSegments[i, 1];
                                // The rows after the removed piece are shifted up to stay parallel
                                // with allPoints. The last row is left stale, and numberOfParts
                                // hides it.
                                for (var j = i; j < numberOfParts - 1; j++)
                                {
                                    connectedSegments[j, 0] = connectedSegments[j + 1, 0];
                                    connectedSegments[j, 1] = connectedSegments[j + 1, 1];
                                }
                                break;
                            }

                            if (connectedSegments[i, 1] == 1 && currentXEnd == nextXEnd && currentYEnd == nextYEnd)
                            {
                                // When the ends meet, the next piece is appended reversed. Its
                                // start becomes the merged piece's new end.
                                ConcatenatePointArrays(ref currentArray, ref nextArray, false, true);

                                allPoints[index] = currentArray;
                                allPoints.RemoveAt(i);
                                concatenatedOne = true;

                                connectedSegments[index, 1] = connectedSegments[i, 0];
                                for (var j = i; j < numberOfParts - 1; j++)
                                {
                                    connectedSegments[j, 0] = connectedSegments[j + 1, 0];
                                    connectedSegments[j, 1] = connectedSegments[j + 1, 1];
                                }
                                break;
                            }
                        }

                        if (connectedSegments[index, 0] == 1)
                        {
                            if (connectedSegments[i, 1] == 1 && currentXStart == nextXEnd && currentYStart == nextYEnd)
                            {
                                // The current piece is appended to the piece before it in the
                                // chain. The current entry is removed, so the merged piece stays
                                // at i.
                                ConcatenatePointArrays(ref nextArray, ref currentArray);

                                allPoints[i] = nextArray;
                                allPoints.RemoveAt(index);
                                concatenatedOne = true;

                                connectedSegments[i, 1] = connectedSegments[index, 1];
                                for (var j = index; j < numberOfParts - 1; j++)
                                {
                                    connectedSegments[j, 0] = connectedSegments[j + 1, 0];
                                    connectedSegments[j, 1] = connectedSegments[j + 1, 1];
                                }
                                break;
                            }
                            
                            if (connectedSegments[i, 0] == 1 && currentXStart == nextXStart && currentYStart == nextYStart)
                            {
                                // When the starts meet, the current piece is reversed first so the
                                // two can be chained. Its old end count therefore moves to the
                                // start.
                                ConcatenatePointArrays(ref currentArray, ref nextArray, true);

                                allPoints[index] = currentArray;
                                allPoints.RemoveAt(i);
                                concatenatedOne = true;

                                connectedSegments[index, 0] = connectedSegments[index, 1];
                                connectedSegments[index, 1] = connectedSegments[i, 1];
                                for (var j = i; j < numberOfParts - 1; j++)
                                {
                                    connectedSegments[j, 0] = connectedSegments[j + 1, 0];
                                    connectedSegments[j, 1] = connectedSegments[j + 1, 1];
                                }
                                break;
                            }
                        }
                    }
                }

                // After a merge the index stays the same, so the grown piece is tried again
                // against the rest. It only moves on once nothing more attaches.
                if (concatenatedOne)
                    numberOfParts--;

                else
                    index++;

            }

            IPolyline modifiedPolyline;

            if (numberOfParts == 1) // all of the separated segments are connected to each other
            {
                var pointArray = allPoints[0];
                modifiedPolyline = ConstructSimplePolyline(ref pointArray, spatialReference);
            }
            else // result contains two or more disconnected polylines
            {
                modifiedPolyline = ConstructMultiPartPolyline(allPoints, spatialReference);
            }

            if (mAware)
                (modifiedPolyline as IMAware).MAware = true;

            if (zAware)
                (modifiedPolyline as IZAware).ZAware = true;

            if (isSimplify)
                modifiedPolyline.Simplify(true, false);

            return modifiedPolyline;
        }

        //remove identical copies of overlapping pieces
        private static void RemoveDuplicateSegments(List<WKSPoint[]> allPoints)
        {
            var numberOfParts = allPoints.Count;

            //since the 'list' mostly is being used to append the parts,
            //using 'list' instead of array improves performance
            var splitSegments = new List<WKSPoint[]>();

            //collect indexes of arrays to remove
            var indexesToRemove = new List<int>();

            // this index will contain references to all unique segments
            var totalSegments = 0;

            //get the total number of segments
            for (var i = 0; i < numberOfParts; i++)
            {
                totalSegments += allPoints[i].Length - 1;
            }

            //create segment collection with room for all segments
            var segmentSet = new SegmentCollection(totalSegments);


            for (var i = 0; i < numberOfParts; i++)
            {
                var pointArray = allPoints[i];

                var lastKeep = 0;

                // compare segment k to the set of all previous segments
                for (var j = 0; j < pointArray.Length - 1; j++)
                {
                    // Contains also inserts the segment when it is absent. Each segment is
                    // therefore checked against every segment seen before it, including earlier
                    // ones in the same array.
                    if (segmentSet.Contains(pointArray[j].X, pointArray[j].Y, pointArray[j + 1].X, pointArray[j + 1].Y))
                    {
                        // A duplicate at the current start of the kept run only moves the start
                        // past it, and nothing is emitted.
                        if (j == lastKeep)
                        {
                            lastKeep += 1;
                        }
                        else
                        {
                            // The run before the duplicate is emitted. It ends at vertex j, the
                            // start of the duplicate segment.
                            var goodSegments = new WKSPoint[j - lastKeep + 1];

                            var writeIx = 0;

                            // construct an array from all the "good" sublines 
                            for (var ix = lastKeep; ix <= j; ix++)
                            {
                                goodSegments[writeIx] = pointArray[ix];
                                writeIx++;
                            }
                            splitSegments.Add(goodSegments);
                            lastKeep = j + 1;
                        }
                    }
                }

                // add the final bit of the segment, if there is anything left after removing the duplicate stuff
                if (lastKeep > 0)
                {
                    if (lastKeep < pointArray.Length - 1)
                    {
                        var goodSegments = new WKSPoint[pointArray.Length - lastKeep];
                        var writeIx = 0;
                        for (var ix = lastKeep; ix < pointArray.Length; ix++)
                        {
                            goodSegments[writeIx] = pointArray[ix];
                            writeIx++;
                        }
                        splitSegments.Add(goodSegments);
                    }

                    //add array index to remove
                    indexesToRemove.Add(i);
                }
            }

            if(indexesToRemove.Count > 0)
            {
                //remove point arrays with duplicated segments
                //iterate in reverse in order not to change indexes of parts to remove, because list's elements will shift left
                for (var i = indexesToRemove.Count- 1; i >= 0; i--)
                {
                    allPoints.RemoveAt(indexesToRemove[i]);
                }
            }

            if (splitSegments.Count > 0)
            {
                //insert arrays with appended parts
                allPoints.AddRange(splitSegments);
            }
        }

        private static void CreateListOfParts(List<IPolyline> polylines, ref List<WKSPoint[]> allPoints, ref ISpatialReference spatialReference)
        {
            foreach (var p in polylines)
            {
                var geomCollection = p as IGeometryCollection;
                if (geomCollection == null) continue;

                //number of parts
                var geometryCount = geomCollection.GeometryCount;

                for (var i = 0; i < geometryCount; i++)
                {
                    //process current part
                    var pointCollection = geomCollection.Geometry[i] as IPointCollection4;
                    if (pointCollection == null) continue;

                    var pointCount = pointCollection.PointCount;

                    var segmentArray = new WKSPoint[pointCount];
                    pointCollection.QueryWKSPoints(0, pointCount, out segmentArray[0]);
                    allPoints.Add(segmentArray);
                }

                //take first polyline's spatial reference if not yet assigned
                if (spatialReference == null && p.SpatialReference != null) spatialReference = p.SpatialReference;
            }
        }

        // Appends the points in the second array to the end of the first array
        private static void ConcatenatePointArrays(ref WKSPoint[] firstArray, ref WKSPoint[] secondArray, bool reverseFirst = false, bool reverseSecond = false)
        {
            // if the first array needs to be reversed before appending
            if (reverseFirst)
                firstArray = firstArray.Reverse().ToArray();

            // The shared vertex is written once. Example: arrays of 3 and 4 points give 3 + 4 - 1
            // = 6 points, and secondArray[0] is skipped.
            var length = firstArray.Length - 1;
            System.Array.Resize(ref firstArray, firstArray.Length + secondArray.Length - 1);

            // if the second array needs to be reversed while appending
            if (reverseSecond)
                for (var i = 1; i < secondArray.Length; i++)
                    firstArray[length + i] = secondArray[secondArray.Length - i - 1];
            else
                for (var i = 1; i < secondArray.Length; i++)
                    firstArray[length + i] = secondArray[i];
        }

        // Creates a single-part polyline from the supplied point array
        public static IPolyline ConstructSimplePolyline(ref WKSPoint[] pointArray, ISpatialReference spatialReference)
        {
            IPolyline polyline = new PolylineClass();
            polyline.SpatialReference = spatialReference;

            IGeometryBridge2 geomBridge = new GeometryEnvironmentClass();
            IPointCollection4 points = polyline as IPointCollection4;
            geomBridge.SetWKSPoints(points, ref pointArray);

            return polyline;
        }

        // Creates a multipart polyline when the input polyline is comprised of more than one disconnected segment
        public static IPolyline ConstructMultiPartPolyline(List<WKSPoint[]> segmentArray, ISpatialReference spatialReference)
        {
            IPolyline polyline = new PolylineClass();
            polyline.SpatialReference = spatialReference;
            IGeometryBridge2 geometryBridge = new GeometryEnvironmentClass();
            var geometryCollection = polyline as IGeometryCollection;

            for (var i = 0; i < segmentArray.Count; i++)
            {
                var array = segmentArray[i];
                var newPath = new PathClass() as ISegmentCollection;

                geometryBridge.SetWKSPoints(newPath as IPointCollection4, ref array);
                geometryCollection.AddGeometry(newPath as IGeometry, Type.Missing, Type.Missing);
            }
            return polyline;
        }

        #region private methods

        /* Custom helper function for PointAndDistance
         * Query the point and distance along the line that are closest to the given set of points. 
         * Uses a simple N-squared algorithm to produce results that are approximately accurate to 
         * within the tolerance given.  There is no guarantee about the order in which the results 
         * are returned. 
         * 
         * polyline: The polyline 
         * 
         * inputPointsList: This collection of Point/Measure object pairs forms the set the closest point and distancece along the polyline are found for. 
         * 
         * tolerance: The comparison tolerance for the returned points (in map units). 
         * 
         */

        public static List<InMemoryCP> CustomQueryPointAndDistance(IPolyline polyline,
            List<CalibrationPointLight> inputPointsList, double tolerance, ref double polylineLength)
        {
            if (polyline == null || inputPointsList == null || inputPointsList.Count == 0 || tolerance < 0.0) return null;

            var polylineGeometryCollection = polyline as IGeometryCollection;
            if (polylineGeometryCollection == null) return null;

            //get input points
            var lPIn = new WKSPoint[inputPointsList.Count];
            for (var j = 0; j < inputPointsList.Count; j++)
            {
                lPIn[j].X = inputPointsList[j].X;
                lPIn[j].Y = inputPointsList[j].Y;
            }

            polylineLength = 0.0;
            var minDist = new MinDistances[lPIn.Length];
                        
            for (var l = 0; l < lPIn.Length; l++) minDist[l] = new MinDistances();

            // Distances are compared squared, so no square root is taken for each point.
            var minDistTol2 = tolerance * tolerance;

            //iterate throuth all parts
            for (var i = 0; i < polylineGeometryCollection.GeometryCount; ++i)
            {
                //get current part
                var currentPath = polylineGeometryCollection.Geometry[i] as IPointCollection4;
                if (currentPath== null || currentPath.PointCount < 2) continue;
                
                //collect path points
                var pathPointCount = currentPath.PointCount;
                var pathPoints = new WKSPoint[pathPointCount];
                currentPath.QueryWKSPoints(0, pathPointCount, out pathPoints[0]);

                //iterate trough path points - each two consequtive points contain the line between them and could produce the point-measure pair
                for (var j = 0; j < pathPointCount - 1; ++j)
                {
                    //current polyline's point's coordinates
                    var polylineX = pathPoints[j].X;
                    var polylineY = pathPoints[j].Y;

                    //next polyline's point's coordinates
                    var nextPolylineX = pathPoints[j + 1].X;
                    var nextPolylineY = pathPoints[j + 1].Y;

                    //segment's length squared
                    var sLength2 = (nextPolylineX - polylineX) * (nextPolylineX - polylineX) + (nextPolylineY - polylineY) * (nextPolylineY - polylineY);

                    // Zero-length segments are skipped. They would make twoTimesSLength zero and
                    // divide by zero at deltaL.
                    if (sLength2 < double.Epsilon) continue;

                    var sLength = Math.Sqrt(sLength2);
                    var twoTimesSLength = 2 * sLength;

                    double xMin, xMax;
                    if (polylineX < nextPolylineX)
                    {//if the current polyline's point is at the left part
                        xMin = polylineX;
                        xMax = nextPolylineX;
                    }
                    else
                    {//if the next polyline's point is at the left part
                        xMin = nextPolylineX;
                        xMax = polylineX;
                    }

                    double yMin, yMax;
                    if (polylineY < nextPolylineY)
                    {//if the current polyline's point is at the bottom part
                        yMin = polylineY;
                        yMax = nextPolylineY;
                    }
                    else
                    {//if the next polyline's point is at the bottom part
                        yMin = nextPolylineY;
                        yMax = polylineY;
                    }

                    //expand the area of the segment slightly
                    xMin -= tolerance;
                    xMax += tolerance;
                    yMin -= tolerance;
                    yMax += tolerance;

                    for (var p = 0; p < lPIn.Length; p++)
                    {
                        var curInPoint = lPIn[p];

                        //skip point-measure pairs that are outside of the current segment's area
                        if (curInPoint.X < xMin || curInPoint.X > xMax || curInPoint.Y < yMin || curInPoint.Y > yMax) continue;

                        var cDistA2 = (polylineX - curInPoint.X) * (polylineX - curInPoint.X) + (polylineY - curInPoint.Y) * (polylineY - curInPoint.Y);
                        var cDistB2 = (nextPolylineX - curInPoint.X) * (nextPolylineX - curInPoint.X) + (nextPolylineY - curInPoint.Y) * (nextPolylineY - curInPoint.Y);

                        // This is the projection of the input point onto the segment, found with
                        // the law of cosines and measured from the segment's start. Example: for a
                        // segment from (0,0) to (10,0) and the point (4,3), sLength2 = 100,
                        // cDistA2 = 25 and cDistB2 = 45, so deltaL = (100 + 25 - 45) / 20 = 4.
                        var deltaL = (sLength2 + cDistA2 - cDistB2) / twoTimesSLength;

                        // A point on the start vertex gets offset 0 and distance 0. A point on the
                        // end vertex gets the full length and distance 0. A projection that falls
                        // before or after the segment is clamped to the nearer vertex. Otherwise
                        // the squared perpendicular distance is cDistA2 - deltaL², which is 25 -
                        // 16 = 9 (a distance of 3) in the example above.
                        if (cDistA2 < double.Epsilon) deltaL = 0.0;
                        else if (cDistB2 < double.Epsilon)
                        {
                            cDistA2 = 0.0;
                            deltaL = sLength;
                        }
                        else if (deltaL < 0.0) deltaL = 0.0;
                        else if (deltaL > sLength)
                        {
                            deltaL = sLength;
                            cDistA2 = cDistB2;
                        }
                        else cDistA2 -= deltaL * deltaL;

                        // A candidate is kept only if it lies within the tolerance and is strictly
                        // closer than the best found so far. On an exact tie, the earlier segment
                        // along the route keeps the match.
                        if (cDistA2 > minDistTol2 || !(cDistA2 < minDist[p].Proximity2)) continue;

                        minDist[p].Proximity2 = cDistA2;
                        // polylineLength holds the length of all earlier segments of all earlier
                        // parts. Distance is therefore measured from the start of the whole
                        // polyline, not from the start of the part.
                        minDist[p].Distance = polylineLength + deltaL;
                        minDist[p].Part = i;
                    }

                    // The length is added even when no point matched this segment, so later
                    // distances stay correct.
                    polylineLength = polylineLength + sLength;
                }
            }

            var cpList = new List<InMemoryCP>(lPIn.Length);
            for (var p = 0; p < lPIn.Length; p++)
            {
                // Points that never came within the tolerance of any segment are dropped. The
                // result can be shorter than the input and is not sorted.
                if (!(minDist[p].Proximity2 <= minDistTol2)) continue;

                var cp = new InMemoryCP
                {
                    Distance = minDist[p].Distance,
                    Measure = inputPointsList[p].M,
                    X = lPIn[p].X,
                    Y = lPIn[p].Y,
                    Part = minDist[p].Part
                };

                cpList.Add(cp);
            }
            return cpList;
        }

        internal static List<InMemoryCP> CustomQueryPointAndDistance3D(IPolyline polyline, List<CalibrationPointLight> inputPointsList, double tolerance, ref double polylineLength)
        {
            if (polyline == null || inputPointsList == null || inputPointsList.Count == 0 || tolerance < 0.0) return null;

            var polylineGeometryCollection = polyline as IGeometryCollection;
            if (polylineGeometryCollection == null) return null;

            var minDist = new MinDistances[inputPointsList.Count];
            for (var l = 0; l < inputPointsList.Count; l++) minDist[l] = new MinDistances();
            
            var minDistTol2 = tolerance * tolerance;

            //iterate throuth all parts
            for (var i = 0; i < polylineGeometryCollection.GeometryCount; ++i)
            {
                //get current part
                var currentPath = polylineGeometryCollection.Geometry[i] as IPointCollection4;
                if (currentPath == null || currentPath.PointCount < 2) continue;

                //collect path points
                var pathPointCount = currentPath.PointCount;

                var pathPoints = new WKSPointZ[pathPointCount];
                currentPath.QueryWKSPointZs(0, pathPointCount, out pathPoints[0]);

                //iterate trough path points - each two consequtive points contain the line between them and could produce the point-measure pair
                for (var j = 0; j < pathPointCount - 1; ++j)
                {
                    //current polyline's point's coordinates
                    var polylineX = pathPoints[j].X;
                    var polylineY = pathPoints[j].Y;
                    var polylineZ = pathPoints[j].Z;

                    //next polyline's point's coordinates
                    var nextPolylineX = pathPoints[j + 1].X;
                    var nextPolylineY = pathPoints[j + 1].Y;
                    var nextPolylineZ = pathPoints[j + 1].Z;

                    //segment's length squared (2D), its 3D length and its 2D length
                    var sLength2 = (nextPolylineX - polylineX) * (nextPolylineX - polylineX) + (nextPolylineY - polylineY) * (nextPolylineY - polylineY);
                    // The projection is done in 2D, but the route length is accumulated in 3D, so
                    // the measure distances follow the slope of the road.
                    var sLength3 = Math.Sqrt(sLength2 + (nextPolylineZ - polylineZ)*(nextPolylineZ - polylineZ));
                    var sLength2D = Math.Sqrt(sLength2);

                    var twoTimesSLength = 2 * sLength2D;

                    //skip identical consecutive points
                    if (sLength3 == 0) continue;

                    double xMin, xMax;
                    if (polylineX < nextPolylineX)
                    {//if the current polyline's point is at the left part
                        xMin = polylineX;
                        xMax = nextPolylineX;
                    }
                    else
                    {//if the next polyline's point is at the left part
                        xMin = nextPolylineX;
                        xMax = polylineX;
                    }

                    double yMin, yMax;
                    if (polylineY < nextPolylineY)
                    {//if the current polyline's point is at the bottom part
                        yMin = polylineY;
                        yMax = nextPolylineY;
                    }
                    else
                    {//if the next polyline's point is at the bottom part
                        yMin = nextPolylineY;
                        yMax = polylineY;
                    }

                    //expand the area of the segment slightly
                    xMin -= tolerance;
                    xMax += tolerance;
                    yMin -= tolerance;
                    yMax += tolerance;

                    double zMin, zMax;
                    if (polylineZ < nextPolylineZ)
                    {//if the current polyline's point is at the bottom part
                        zMin = polylineZ;
                        zMax = nextPolylineZ;
                    }
                    else
                    {
                        zMin = nextPolylineZ;
                        zMax = polylineZ;
                    }

                    zMin -= tolerance;
                    zMax += tolerance;

                    for (var k = 0; k < inputPointsList.Count; k++)
                    {
                        var curInPoint = inputPointsList[k];

                        //skip point-measure pairs that are outside of the current segment's area
                        if (curInPoint.X < xMin || curInPoint.X > xMax || 
                            curInPoint.Y < yMin || curInPoint.Y > yMax) continue;

                        var cDistA2 = (polylineX - curInPoint.X) * (polylineX - curInPoint.X) + (polylineY - curInPoint.Y) * (polylineY - curInPoint.Y);
                        var cDistB2 = (nextPolylineX - curInPoint.X) * (nextPolylineX - curInPoint.X) + (nextPolylineY - curInPoint.Y) * (nextPolylineY - curInPoint.Y);

                        var deltaL = (sLength2 + cDistA2 - cDistB2) / twoTimesSLength;

                        if (cDistA2 == 0.0) deltaL = 0.0; //should be an epsilon compare
                        else if (cDistB2 == 0.0)
                        {
                            cDistA2 = 0.0;
                            deltaL = sLength2D;
                        }
                        else if (deltaL < 0.0) deltaL = 0.0;
                        else if (deltaL > sLength2D)
                        {
                            deltaL = sLength2D;
                            cDistA2 = cDistB2;
                        }
                        else cDistA2 -= deltaL * deltaL;

                        if (cDistA2 > minDistTol2 || !(cDistA2 < minDist[k].Proximity2)) continue;

                        minDist[k].Proximity2 = cDistA2;
                        minDist[k].Part = i;
                        // The segment index is kept so that splitPolylineAtPoints can later split
                        // exactly this segment.
                        minDist[k].Segment = j;

                        //Calculate the distance of the point from origin
                        var pointDeltaXY = 0.0;
                        if (sLength2D != 0)
                            pointDeltaXY = deltaL/sLength2D*sLength3;

                        minDist[k].Distance = polylineLength + pointDeltaXY;
                        // The height gained over that offset is the other leg of the right
                        // triangle, and it is added to the start vertex Z. In the example,
                        // sqrt(2.5² - 2²) = 1.5 above polylineZ.
                        minDist[k].Elevation = polylineZ + Math.Sqrt(pointDeltaXY*pointDeltaXY - deltaL*deltaL);
                    }
                        
                    // The 3D length is accumulated so that Distance is comparable to the Length3D
                    // values used during interpolation.
                    polylineLength = polylineLength + sLength3;

                }
            }

            var cpList = new List<InMemoryCP>(inputPointsList.Count);
            for (var p = 0; p < inputPointsList.Count; p++)
            {
                if (!(minDist[p].Proximity2 <= minDistTol2)) continue;

                var cp = new InMemoryCP
                {
                    Distance = minDist[p].Distance,
                    Measure = inputPointsList[p].M,
                    X = inputPointsList[p].X,
                    Y = inputPointsList[p].Y,
                    Part = minDist[p].Part,
                    Segment = minDist[p].Segment,
                };

                //If the input point has no Z, we use the estimated elevation
                if (inputPointsList[p].Z == 0)
                    cp.Z = minDist[p].Elevation;
                else
                    cp.Z = inputPointsList[p].Z;

                cpList.Add(cp);
            }
            return cpList;
        }

        /*Custom helper function for CalibrateByDistance: interpolates the m-values of the polyline's vertices
        * from the measures and distances of the calibration points.
        * Assumes the calibration points are sorted by part and distance.
        */
        internal static void CustomCalibrateByDistance(IPolyline polyline, List<InMemoryCP> calibrationPoints) //should work for temporal
        {
            if (polyline == null || calibrationPoints == null || calibrationPoints.Count == 0) return;

            //get geometry collection
            var polylineGeometryCollection = polyline as IGeometryCollection;
            if (polylineGeometryCollection == null) return;

            var arrayCount = polylineGeometryCollection.GeometryCount;

            //distance from the beginning of the polyline to the point whose measure is being interpolated
            var distance = 0.0;
            var curPointsIndex = 0;

            var cpArrLen = calibrationPoints.Count;

            // This branch can never run, because an empty list already returned at the first
            // guard.
            if (cpArrLen == 0)
                //don't calibrate if there were no calibration points
            {
                (polyline as IMAware).DropMs();
                return;
            }

            //calibrate each part
            for (var i = 0; i < arrayCount; i++)
            {
                var currentPath = polylineGeometryCollection.Geometry[i] as IPointCollection4;
                if (currentPath == null || currentPath.PointCount == 0)
                    continue;

                var ptCount = currentPath.PointCount;

                while (curPointsIndex < cpArrLen && calibrationPoints[curPointsIndex].Part < i) curPointsIndex++;

                // A part with no calibration points gets NaN measures. Its length is still added
                // to distance, so later parts stay aligned with the calibration point distances.
                if (curPointsIndex >= cpArrLen || calibrationPoints[curPointsIndex].Part > i)
                {//no calibration points for the current polyline part

                    for (var j = 0; j < ptCount; j++)
                        currentPath.Point[j].M = double.NaN;

                    //don't forget to calculate the length
                    for (var j = 1; j < ptCount; j++)
                    {
                        var x = currentPath.Point[j - 1].X;
                        var y = currentPath.Point[j - 1].Y;
                        var x2 = currentPath.Point[j].X;
                        var y2 = currentPath.Point[j].Y;

                        var deltaX = x2 - x;
                        var deltaY = y2 - y;

                        var length = Math.Sqrt(deltaX * deltaX + deltaY * deltaY);

                        distance = distance + length;
                    }
                }
                else
                {
                    //at least one calibration point found

                    currentPath.Point[0].M = calibrationPoints[curPointsIndex].Measure;
                    for (var j = 1; j < ptCount; j++)
                    {
                        var x = currentPath.Point[j - 1].X;
                        var y = currentPath.Point[j - 1].Y;
                        var x2 = currentPath.Point[j].X;
                        var y2 = currentPath.Point[j].Y;

                        var deltaX = x2 - x;
                        var deltaY = y2 - y;

                        var length = Math.Sqrt(deltaX * deltaX + deltaY * deltaY);
                        var lenP = length;
                        distance = distance + lenP;

                        // The index moves forward until the current and next calibration points
                        // bracket the running distance. It stops at the second-to-last point, so
                        // vertices past the last point use the last pair.
                        while (curPointsIndex < cpArrLen - 1 && (calibrationPoints[curPointsIndex].Part == i &&
                            !(calibrationPoints[curPointsIndex].Distance <= distance &&
                            calibrationPoints[curPointsIndex + 1].Distance >= distance)))
                        {
                            curPointsIndex++;
                        }

                        var slope = (calibrationPoints[curPointsIndex + 1].Measure - calibrationPoints[curPointsIndex].Measure) / (calibrationPoints[curPointsIndex + 1].Distance - calibrationPoints[curPointsIndex].Distance);
                        currentPath.Point[j].M = calibrationPoints[curPointsIndex].Measure + (slope * (distance - calibrationPoints[curPointsIndex].Distance));
                    }
                }
            }
        }

        /// <param name="polyline">polyline that represents a 'loop' that could be a part of a 'lollipop'</param>
        /// <param name="calibrationPoints">The list of calibration points</param>
        /// <param name="xyTolerance">XY tolerance is usually one millimeter</param>
        internal static void CalibratePolylineByDistance3D(IPolyline polyline, List<InMemoryCP> calibrationPoints, double xyTolerance)
        {
            if (polyline == null || polyline.IsEmpty) return;

            if (calibrationPoints == null)
            {
                (polyline as IMAware).DropMs();
                return;
            }

            // The polyline is split so that every calibration point sits on a vertex. Measures can
            // then be written segment by segment from vertex to vertex.
            var pointsInOrder = splitPolylineAtPoints(polyline, calibrationPoints, xyTolerance);
            // At least two points are needed to get a slope. With fewer, the measures are dropped
            // instead of being guessed.
            if (pointsInOrder.Count < 2)
            {
                (polyline as IMAware).DropMs();
                return;
            }

            //extrapolating to the left
            InMemoryCP firstCP;
            InMemoryCP nextCP = pointsInOrder[0];
            firstCP = pointsInOrder[1];
            var deltaDistance = Math.Abs(firstCP.Distance - nextCP.Distance);
            var slope = 0.0;
            // The slope is negated because this extrapolation walks away from the first point,
            // against the direction of the measures.
            if (deltaDistance!=0)
                slope = -(firstCP.Measure - nextCP.Measure) / deltaDistance;

            // Direction is decided by part and segment order, not by distance. This is because on
            // a loop the distance alone does not tell which way along the path the next point
            // lies.
            if (nextCP.Part < firstCP.Part || (nextCP.Part == firstCP.Part && nextCP.Segment < firstCP.Segment))
                interpolateSegmentsBackward(polyline, nextCP.Part, nextCP.Segment - 1, 0, 0, slope, nextCP.Measure);
            else//extrapolate towards end of polyline
                interpolateSegmentsForward(polyline, nextCP.Part, nextCP.Segment, -1, -1, slope, nextCP.Measure);

            //interpolate between the first and last measure

            nextCP = pointsInOrder[0];
            for (var i = 1; i < pointsInOrder.Count; i++)
            {
                firstCP = pointsInOrder[i];

                deltaDistance = Math.Abs(firstCP.Distance - nextCP.Distance);
                slope = 0.0;
                if (deltaDistance!=0)
                    slope = (firstCP.Measure - nextCP.Measure) / deltaDistance;

                // For each consecutive pair, the segments between them are written. The walk goes
                // forward or backward depending on which of the two points comes first in the
                // geometry.
                if ((nextCP.Part < firstCP.Part) ||
                    (nextCP.Part == firstCP.Part && nextCP.Segment < firstCP.Segment))
                    interpolateSegmentsForward(polyline, nextCP.Part, nextCP.Segment, firstCP.Part, firstCP.Segment - 1, slope, nextCP.Measure);
                else
                    interpolateSegmentsBackward(polyline, nextCP.Part, nextCP.Segment - 1, firstCP.Part, firstCP.Segment, slope, nextCP.Measure);

                nextCP = firstCP;
            }

            //extrapolate to the right
            firstCP = pointsInOrder[pointsInOrder.Count - 1];
            nextCP = pointsInOrder[pointsInOrder.Count - 2];
            deltaDistance = Math.Abs(firstCP.Distance - nextCP.Distance);
            slope = 0.0;
            if (deltaDistance!=0)
                slope = (firstCP.Measure - nextCP.Measure) / deltaDistance;

            // The segments beyond the last point are extrapolated with the slope of the last pair,
            // continuing away from the next-to-last point.
            if (nextCP.Part < firstCP.Part || (nextCP.Part == firstCP.Part && nextCP.Segment < firstCP.Segment))
                 interpolateSegmentsForward(polyline, firstCP.Part, firstCP.Segment, -1, -1, slope, firstCP.Measure);
            else//extrapolate towards beginning of polyline
                 interpolateSegmentsBackward(polyline, firstCP.Part, firstCP.Segment - 1, 0, 0, slope, firstCP.Measure);
        }
        
        //XY tolerance is usually one millimeter
        private static List<InMemoryCP> splitPolylineAtPoints(IPolyline routePolyline, List<InMemoryCP> calibrationPoints, double xytolerance)
        {
            var tempPointsList = new List<InMemoryCP>();
            IPoint pointGeneratedOnSegment = new PointClass();
            (pointGeneratedOnSegment as IZAware).ZAware = true;//split points need Z for future calcs
            
            var distanceFromCurve = 0.0;

            IGeometryBridge objGeomaBridge = new GeometryEnvironmentClass();
            var isRightSide = false;

            IPoint basePointForLocation = new PointClass();
            (basePointForLocation as IMAware).MAware = true;
                        
            for (var i = 0; i < calibrationPoints.Count; i++)
            {
                basePointForLocation.PutCoords(calibrationPoints[i].X, calibrationPoints[i].Y);
                basePointForLocation.M = calibrationPoints[i].Measure;

                var startSegmentIndex = calibrationPoints[i].Segment;
                
                // get the point of interest
                var polylineParts = (routePolyline as IGeometryCollection).Geometry[calibrationPoints[i].Part] as ISegmentCollection;
                var segment = polylineParts.Segment[startSegmentIndex];
                var distAlongCurve = 0.0;
                segment.QueryPointAndDistance(esriSegmentExtension.esriNoExtension, basePointForLocation, false, pointGeneratedOnSegment, ref distAlongCurve, ref distanceFromCurve, ref isRightSide);
                
                double originalSegmentLength = segment.Length;
                var splitPolylineAboveTolerance = true;
                // A point within the XY tolerance of the segment start is taken to be on that
                // existing vertex, and no split is made.
                if (Math.Abs(distAlongCurve) < xytolerance)
                {
                    splitPolylineAboveTolerance = false;
                }
                else if (Math.Abs(originalSegmentLength - distAlongCurve) < xytolerance)
                {
                    startSegmentIndex++;
                    splitPolylineAboveTolerance = false;
                }

                if (splitPolylineAboveTolerance)
                {
                    //split the polyline with some tolerance 
                    ISegment[] splitSegments = new ISegment[2];
                    splitAtDistance((segment as ILine), distAlongCurve, false, pointGeneratedOnSegment, out splitSegments[0], out splitSegments[1]);

                    // One segment is replaced by two, so every later segment index in this part
                    // shifts by one.
                    objGeomaBridge.ReplaceSegments(polylineParts, startSegmentIndex, 1, ref splitSegments);
                    // After the split, the calibration point is the start vertex of the second
                    // half.
                    startSegmentIndex++;

                    //update segment index for current point
                    for (var j = i + 1; j < calibrationPoints.Count; j++)
                    {
                        if (calibrationPoints[j].Part == calibrationPoints[i].Part)
                            calibrationPoints[j].Segment += 1;
                    }

                    Utils.ExtensionMethods.ReleaseComObject(splitSegments[0]);
                    Utils.ExtensionMethods.ReleaseComObject(splitSegments[1]);
                    splitSegments = null;
                }

                var modifiedCalPoint = new InMemoryCP
                {
                    X = calibrationPoints[i].X,
                    Y = calibrationPoints[i].Y,
                    Z = calibrationPoints[i].Z,
                    Distance = calibrationPoints[i].Distance,
                    Measure = calibrationPoints[i].Measure,
                    Segment = startSegmentIndex,
                    Part = calibrationPoints[i].Part
                };
                tempPointsList.Add(modifiedCalPoint);
            }

            Utils.ExtensionMethods.ReleaseComObject(pointGeneratedOnSegment);
            pointGeneratedOnSegment = null;
            Utils.ExtensionMethods.ReleaseComObject(basePointForLocation);
            basePointForLocation = null;
            return tempPointsList;
        }
        
        private static void splitAtDistance(ILine line, double distance, bool bAsRatio, IPoint splitPoint, out ISegment startSegment, out ISegment endSegment)
        { 
            // query the Point given the distance
            line.QueryPoint(esriSegmentExtension.esriNoExtension, distance, bAsRatio, splitPoint);
            
            // make two new segments
            startSegment = new LineClass();
            (startSegment as ILine).PutCoords(line.FromPoint, splitPoint);
            startSegment.SpatialReference = line.SpatialReference;
            
            endSegment = new LineClass();            
            (endSegment as ILine).PutCoords(splitPoint, line.ToPoint);
            endSegment.SpatialReference = line.SpatialReference;
        }

        private static void interpolateSegmentsBackward(IPolyline polyline, int fromPart, int fromSegment, int toPart, int toSegment, double slope, double offset) //should work for temporal
        {
            // segments after the second point need to be interpolated based on the distance-to-measure 
            // ratio of the second segment
            var geoCollection = polyline as IGeometryCollection;

            // A fromSegment of -1 means the walk starts before segment 0, so it continues from the
            // last segment of the previous part. If there is no previous part, there is nothing to
            // write.
            if (fromSegment == -1)//start from the last part
            {
                fromPart--;
                if (fromPart >= 0)
                {
                    var spCollection = geoCollection.Geometry[fromPart] as ISegmentCollection;
                    fromSegment = spCollection.SegmentCount - 1;
                }
                else
                    return;
            }

            double length;
            var distAlongCurve = 0.0;

            var part = fromPart;
            var segIndex = fromSegment;
           
            var spCollection1 = geoCollection.Geometry[part] as ISegmentCollection;

            var segCount = spCollection1.SegmentCount;

            ISegment segment;
            var pESegment = spCollection1.EnumSegments;

            // Previous() returns the segment before the enumerator position. ResetToEnd makes the
            // first call return the last segment, and SetAt positions the enumerator for any other
            // starting segment.
            if (fromSegment == segCount - 1)
                pESegment.ResetToEnd();
            else
                pESegment.SetAt(0, fromSegment);

            var p = 0;
            var s = 0;

            // Both bounds are inclusive. A toPart and toSegment of 0 and 0 write back through the
            // first segment of the first part.
            while (part > toPart || (part == toPart && segIndex >= toSegment))
            {
                pESegment.Previous(out segment, ref p, ref s);
                // Length3D is used so that measure spacing matches the 3D distances from
                // CustomQueryPointAndDistance3D.
                length = (segment as ICurve3D).Length3D;

                var m = offset + (slope * distAlongCurve);
                distAlongCurve += length;
                var m2 = offset + (slope * distAlongCurve);
                
                // While walking backward, the segment's to-vertex is reached first. It therefore
                // gets m, and the from-vertex gets the larger accumulated distance, m2.
                segment.PutVertexAttributes(esriGeometryAttributes.esriAttributeM, m2, m);

                segIndex--;
                if (segIndex < 0)
                {
                    part--;
                    if (part >= 0)
                    {
                        var spCollection = geoCollection.Geometry[part] as ISegmentCollection;
                        segCount = spCollection.SegmentCount;
                        segIndex = segCount - 1;

                        pESegment = spCollection.EnumSegments;
                        pESegment.ResetToEnd();
                    }
                }
            }
        }

        private static void interpolateSegmentsForward(IPolyline polyline, int fromPart, int fromSegment, int toPart, int toSegment, double slope, double offset)//should work for temporal
        {
            // segments after the second point need to be interpolated based on the distance-to-measure 
            // ratio of the second segment
            var geoCollection = polyline as IGeometryCollection;
            // A toPart of -1 means the walk runs to the last segment of the last part.
            if (toPart == -1)//include all the parts, till the end of the polyline
            {
                toPart = geoCollection.GeometryCount - 1;
                var lastSpCollection = geoCollection.Geometry[geoCollection.GeometryCount - 1] as ISegmentCollection;
                toSegment = lastSpCollection.SegmentCount - 1;
            }

            var distAlongCurve = 0.0;

            var part = fromPart;
            var segIndex = fromSegment;

            var spCollection = geoCollection.Geometry[part] as ISegmentCollection;
            var segCount = spCollection.SegmentCount;

            // A start past the last segment of the only part in range means the calibration point
            // is on the final vertex, so there is nothing to extrapolate.
            if (fromPart == toPart && fromSegment > segCount - 1) return;
            var pESegment = spCollection.EnumSegments;

            pESegment.Reset();
            if (fromSegment > 0)
                pESegment.Skip(fromSegment);

            var p = 0;
            var s = 0;

            while (part < toPart || (part == toPart && segIndex <= toSegment))
            {
                pESegment.Next(out ISegment segment, ref p, ref s);
                var length = 0.0;
                if (segment is ICurve3D lCurve) length = lCurve.Length3D;
                else if (segment != null) length = segment.Length;

                var m = offset + (slope * distAlongCurve);
                distAlongCurve += length;

                var m2 = offset + (slope * distAlongCurve);
                // Both vertices of each segment are set, so shared vertices between segments are
                // written twice with the same value.
                segment.PutVertexAttributes(esriGeometryAttributes.esriAttributeM, m, m2);

                segIndex++;
                if (segIndex < segCount) continue;

                part++;
                // Moving past the last part only advances the counter, and the while condition
                // then ends the loop.
                if (part >= geoCollection.GeometryCount) continue;
                spCollection = geoCollection.Geometry[part] as ISegmentCollection;
                segCount = spCollection.SegmentCount;
                segIndex = 0;
                pESegment = spCollection.EnumSegments;
                pESegment.Reset();
            }
        }

        #endregion

        public static bool IsSpatialGapExist(IPolyline polyline)
        {
            var geoCollection = polyline as IGeometryCollection;
            // A single-part polyline never has a gap.
            if (geoCollection == null || geoCollection.GeometryCount < 2)
                return false;

            var polylineTemp = new Geometry.Polyline();
            polylineTemp.AddPolyline(polyline, false, false);
            
            return polylineTemp.IsSpatialGapExist();
        }

        //it romoves all unnecessary segments
        public static IPolyline GetPathByPoint(IPolyline sourcePolyline, IPoint point, double tolerance)
        {
            if (!(sourcePolyline is IGeometryCollection) || point == null) return null;

            var polylineTemp = new Geometry.Polyline();
            // Connecting paths are merged first, so the returned path includes every piece chained
            // to the one near the point.
            polylineTemp.AddPolyline(sourcePolyline, true, true);
            polylineTemp.MergeConnectingPaths();

            var path = polylineTemp.GetPathByPoint(point, tolerance);

            if (path == null) return null;

            var sourcePolylineTemp = new Geometry.Polyline();
            sourcePolylineTemp.AddPath(path);

            return sourcePolylineTemp.ConstructPolyline(sourcePolyline.SpatialReference);
        }

        //represents a segment with two points with X, Y attributes
        private struct Segment
        {
            internal double p1X;
            internal double p1Y;

            internal double p2X;
            internal double p2Y;

            public static bool operator == (Segment f, Segment s)
            {
                return f.p1X == s.p1X && f.p1Y == s.p1Y &&
                       f.p2X == s.p2X && f.p2Y == s.p2Y;
            }

            public static bool operator !=(Segment f, Segment s)
            {
                return !(f == s);
            }

            public override bool Equals(object obj)
            {
                return this == (Segment) obj;
            }

            public override int GetHashCode()
            {
                // Equal segments give equal sums and therefore equal hashes. Different segments
                // with the same coordinate sum collide.
                return (this.p1X + p1Y + p2X + p2Y).GetHashCode();
            }

            internal void SetPoints(WKSPoint l, WKSPoint r)
            {
                // The endpoints are ordered by X, so a segment compares equal regardless of its
                // direction. When the X values are equal, the second argument comes first.
                if (l.X < r.X)
                {
                    p1X = l.X;
                    p1Y = l.Y;

                    p2X = r.X;
                    p2Y = r.Y;
                }
                else
                {
                    p1X = r.X;
                    p1Y = r.Y;

                    p2X = l.X;
                    p2Y = l.Y;
                }
            }
        }

        private class SegmentCollection
        {
            private int _curIx;
            private X_BTree[] _p;

            private SegmentCollection()
            {
            }

            internal SegmentCollection(int capacity)
            {
                // The tree is unbalanced and has a fixed capacity. The caller sizes it to the
                // total segment count, which is the most entries it can ever receive.
                _p = new X_BTree[capacity];
            }

            //calculate the existence in a binary tree using segments' points coordinates as tree's indexes
            internal bool Contains(double p1X, double p1Y, double p2X, double p2Y)
            {
                // The first segment becomes the root at index 0. A child index of 0 can then mean
                // "no child", because the root is never anyone's child.
                if (_curIx == 0)
                {
                    _p[0].p1X = p1X;
                    _p[0].p1Y = p1Y;
                    _p[0].p2X = p2X;
                    _p[0].p2Y = p2Y;
                    _curIx++;
                    return false;
                }

                var index = 0;
                while (true)
                {
                    if ((_p[index].p1X == p1X) && (_p[index].p1Y == p1Y) && (_p[index].p2X == p2X) &&
                        (_p[index].p2Y == p2Y))
                    {
                        return true;
                    }

                    // Ordering is lexicographic by p1X, p1Y, p2X, p2Y. Segments are stored as
                    // given, so the same segment traversed in reverse is a different key.
                    if (_p[index].p1X < p1X || (_p[index].p1X == p1X && _p[index].p1Y < p1Y) ||
                        (_p[index].p1X == p1X && _p[index].p1Y == p1Y && _p[index].p2X < p2X) ||
                        (_p[index].p1X == p1X && _p[index].p1Y == p1Y && _p[index].p2X == p2X && _p[index].p2Y < p2Y))
                    {
                        if (_p[index].biggerIx == 0)
                        {
                            _p[index].biggerIx = _curIx;
                            _p[_curIx].p1X = p1X;
                            _p[_curIx].p1Y = p1Y;
                            _p[_curIx].p2X = p2X;
                            _p[_curIx].p2Y = p2Y;
                            _curIx++;

                            return false;
                        }
                        index = _p[index].biggerIx;
                    }
                    else
                    {
                        if (_p[index].smallerIx == 0)
                        {
                            _p[index].smallerIx = _curIx;
                            _p[_curIx].p1X = p1X;
                            _p[_curIx].p1Y = p1Y;
                            _p[_curIx].p2X = p2X;
                            _p[_curIx].p2Y = p2Y;
                            _curIx++;

                            return false;
                        }
                        index = _p[index].smallerIx;
                    }
                }
            }

            //stores segments' points and segment's associations with other segments, so it could be navigated without search
            private struct X_BTree
            {
                internal double p1X;
                internal double p1Y;

                internal double p2X;
                internal double p2Y;

                internal int smallerIx;
                internal int biggerIx;
            }
        }

        private class MinDistances
        {
            public double Distance;
            public int Part;
            public int Segment;
            public double Elevation;

            /// <summary>
            /// MaxValue marks "no match yet". Any real squared distance within the tolerance
            /// replaces it.
            /// </summary>
            public double Proximity2 = double.MaxValue;

            public MinDistances()
            {
                Distance = 0.0;
                Part = 0;
                Segment = 0;
                Elevation = 0.0;
            }
        }

        private static Logger _logger = LogManager.GetCurrentClassLogger();
    }
}
