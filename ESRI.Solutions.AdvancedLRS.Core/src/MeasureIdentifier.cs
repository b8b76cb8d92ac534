/*
 * Reads linear-referencing measures from M-aware route polylines. Points are projected onto a
 * route to get the measure at the nearest location. Route feature classes or layers are searched
 * with an envelope, an optional where clause and an optional temporal view date, and every measure
 * each route carries near the envelope centre is collected. Reference-offset results express a
 * clicked measure as a nearby reference point's label plus or minus a distance. The LRS, the
 * rounding digit count, the 3D switch and a search tolerance taken from the centerline spatial
 * reference are fixed at construction and shared by every method.
 */
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Location;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NLog;
using ESRI.Solutions.AdvancedLRS.Core.RouteCalibration;

namespace ESRI.Solutions.AdvancedLRS.Core
{
    /// <summary>
    /// Every field is assigned only in the constructor, so repeated identify calls on one instance
    /// use the same tolerance, rounding and 3D settings.
    /// </summary>
    public sealed class MeasureIdentifier
    {
        #region Fields

        private static Logger _logger = LogManager.GetCurrentClassLogger();  // nlog logger

        /// <summary>
        /// Amount added on each side of a point's envelope before routes are searched. It starts at
        /// 0.001 map units and becomes five times the centerline XY tolerance when that tolerance
        /// is valid; for example, an XY tolerance of 0.001 gives 0.005.
        /// </summary>
        private readonly double _lrsSearchTolerance;
        /// <summary>
        /// When true, projections use 3D distance along the curve wherever the input point carries
        /// a usable Z. Those distances are converted back to 2D before measures are read by
        /// distance.
        /// </summary>
        private readonly bool _use3D;
        private readonly Lrs _lrs;
        /// <summary>
        /// Number of decimal digits passed to Round for every measure and offset produced here; the
        /// constructor keeps it within 0 to 9.
        /// </summary>
        private readonly int _numDigits;

        #endregion

        #region Constructor

        /// <summary>
        /// lrs may be null, in which case the search tolerance keeps its default. The temporal
        /// filters in later methods still read _lrs.FeatureWorkspace, though.
        /// </summary>
        public MeasureIdentifier(Lrs lrs, int numDigits = 9, bool use3D = false)
        {
            _lrs = lrs;

            // An out-of-range digit count, such as -1 or 12, falls back to 9 instead of failing.
            if (numDigits < 0 || numDigits > 9) { _numDigits = 9; }
            else { _numDigits = numDigits; }

            _lrsSearchTolerance = .001;
            _use3D = use3D;

            if (lrs != null && lrs.CenterlineFeatureClass != null)
            {
                // The centerline class is cast to IGeoDataset to read its spatial reference. A
                // null reference leaves the default tolerance in place.
                ISpatialReference sr = ((IGeoDataset)lrs.CenterlineFeatureClass).SpatialReference;
                if (sr != null)
                {
                    ISpatialReferenceTolerance srTolerance = (ISpatialReferenceTolerance)sr;
                    // Only a tolerance the spatial reference reports as valid is used; any other
                    // state keeps 0.001.
                    if (srTolerance.XYToleranceValid == esriSRToleranceEnum.esriSRToleranceOK)
                    {
                        _lrsSearchTolerance = 5*srTolerance.XYTolerance;
                    }
                }
            }
        }

        #endregion

        #region Private Methods


        /// <summary>
        /// Get the related calibration points to the provided clickpoint, calibration points , tolerance,if its a calibaration point feature class, networkMeasureatClickPoint are used to calulcate the related calibaration points and measures
        /// if no calibaration points are there wit the supplied netwok and route id, then no measure values are calculated and result list will be empty
        /// </summary>
        /// <param name="clickPoint"></param>
        /// <param name="referenceOffsetProperties"></param>
        /// <param name="networkMeasureatClickPoint"></param>
        /// <param name="calibrationPoints"></param>
        /// <param name="tolerance"></param>
        /// <param name="isCalibrationPointFC"></param>
        /// <returns></returns>
        private List<NetworkMeasures> getReferenceOffsetLocation(IPoint clickPoint, ReferenceOffsetIdentifyProperties referenceOffsetProperties, NetworkMeasures networkMeasureatClickPoint, List<CalibrationPoint> calibrationPoints, double tolerance, bool isCalibrationPointFC, Hashtable displayValues)
        {
            // Stays empty when no reference point lies within tolerance of the route, or when the
            // click point cannot be projected onto the route.
            var resultList = new List<NetworkMeasures>();
            //Convert calibration points to memory cps
            //New routine, calculate the measures based on the route Geomety
            List<CalibrationPointLight> inputCPs = calibrationPoints.Select(obj => new CalibrationPointLight() { X = ((IPoint)obj.Shape).X, Y = ((IPoint)obj.Shape).Y }).ToList();
            // The lightweight list carries only X and Y. Object id, route id and shape are
            // recovered further down by matching coordinates back to the full reference points.
            if (inputCPs.Count > 0)
            {
                var pointAndDist3Dtolerance = 0d;
                List<RouteCalibration.InMemoryCP> resultPoints;
                // The 3D query is chosen only when 3D is enabled and the click point has a
                // numeric, nonzero Z. A Z of exactly 0 is treated as missing and falls back to the
                // 2D query.
                if (_use3D && clickPoint.Z != 0 && !double.IsNaN(clickPoint.Z))
                {
                    resultPoints = RouteGeometry.CustomQueryPointAndDistance3D(networkMeasureatClickPoint.RouteGeometry, inputCPs, tolerance, ref pointAndDist3Dtolerance);
                }
                else
                {
                    // Each returned candidate is later read for X, Y and Distance, and its
                    // Distance is compared with the click point's distance along the same route.
                    resultPoints = RouteGeometry.CustomQueryPointAndDistance(networkMeasureatClickPoint.RouteGeometry, inputCPs, tolerance, ref pointAndDist3Dtolerance);
                }

                // Without any candidate near the route, nothing more is computed and the empty
                // list is returned.
                if (resultPoints.Count > 0)
                {
                    //get the closest point 
                    IPoint point = new PointClass();
                    ((IZAware)point).ZAware = true;
                    ((IZAware)clickPoint).ZAware = true;
                    // distAlong receives the click point's distance from the route start. The same
                    // 2D-or-3D condition as the candidate query decides how it is measured, so the
                    // two distances are comparable.
                    double distAlong = 0;
                    double distanceFromCurve = 0;
                    if (_use3D && clickPoint.Z != 0 && !double.IsNaN(clickPoint.Z))
                    {                    
                        ((ICurve3D)networkMeasureatClickPoint.RouteGeometry).QueryPointAndDistance3D(esriSegmentExtension.esriNoExtension, clickPoint, false, point, ref distAlong, ref distanceFromCurve);
                        
                    }
                    else {
                        // This overload returns the nearest route point and its distance along the
                        // route through out parameters, replacing the point created above.
                        networkMeasureatClickPoint.RouteGeometry.QueryPointAndDistance(clickPoint, false, out point, out distAlong);
                    }
                    if (!point.IsNullOrEmpty())
                    {
                        // res1 is the nearest candidate at or behind the click point, found as the
                        // smallest non-negative value of distAlong minus candidate distance. res2
                        // below is the nearest candidate at or ahead of it.
                        var res1 = resultPoints.Select(cp => new { cp, d = distAlong - cp.Distance })
                                               .Where(a => a.d >= 0)
                                               .OrderBy(a => a.d)
                                               .Select(a => a.cp)
                                               .FirstOrDefault();
                        var res2 = resultPoints.Select(cp => new { cp, d = cp.Distance - distAlong })
                                               .Where(a => a.d >= 0)
                                               .OrderBy(a => a.d)
                                               .Select(a => a.cp)
                                               .FirstOrDefault();

                        RouteCalibration.InMemoryCP closestPoint;

                        // If one side has no candidate, the other side wins. If both exist, the
                        // smaller gap wins and a tie goes to res2. Example: a click at 120 with
                        // candidates at 100 and 135 gives gaps of 20 and 15, so the candidate at
                        // 135 is chosen.
                        if (object.Equals(res1, null))
                            closestPoint = res2;
                        else if (object.Equals(res2, null))
                            closestPoint = res1;
                        else
                        {
                            var res1AbsDist = Math.Abs(distAlong - res1.Distance);
                            var res2AbsDist = Math.Abs(distAlong - res2.Distance);
                            if (res1AbsDist < res2AbsDist)
                                closestPoint = res1;
                            else
                                closestPoint = res2;
                        }

                        var clickPointDist = distAlong;
                        var closestPointDist = closestPoint.Distance;

                        //Changing the logic to match the 1st Result calibration point. For offset calibration points the filter was returning 2 matches for the closet point. the same point on either side
                        //and each on a different route. Now, with this logic we query on the defined class route_id. If we find any calibaration point then only we use that list. otherwise the default list. 
                        //this is a way of sorting the list
                        IEnumerable<CalibrationPoint> calibrationPointsResult =
                            calibrationPoints.Where(obj =>
                                ((IPoint)obj.Shape).X == closestPoint.X &&
                                ((IPoint)obj.Shape).Y == closestPoint.Y);

                        // Exact X and Y equality maps the chosen candidate back to the full
                        // reference points, so several points stacked at one location all match.
                        // For the LRS calibration point class, matches on the click route are
                        // preferred; if none has that route id, the whole match set is kept.
                        if (isCalibrationPointFC)
                        {
                            var tempResult = calibrationPointsResult.Where(obj => obj.RouteId == networkMeasureatClickPoint.RouteId);
                            if (tempResult != null && tempResult.Count() > 0)
                                calibrationPointsResult = tempResult;
                        }

                        // One NetworkMeasures is produced per matched reference point. It copies
                        // the click route's id, geometry, measure range and dates, but carries the
                        // click network's id under the reference-offset network name.
                        foreach (var cp in calibrationPointsResult)
                        {
                            var measureRes = new NetworkMeasures()
                            {
                                Network = new Network()
                                {
                                    NetworkId = networkMeasureatClickPoint.Network.NetworkId,
                                    Name = referenceOffsetProperties.ReferenceOffsetNetworkName
                                },
                                RouteId = networkMeasureatClickPoint.RouteId,
                                RouteGeometry = networkMeasureatClickPoint.RouteGeometry,
                                RouteMinMeasure = networkMeasureatClickPoint.RouteMinMeasure,
                                RouteMaxMeasure = networkMeasureatClickPoint.RouteMaxMeasure,
                                MeasureDisplayString = new List<string>(),
                                FromDate = networkMeasureatClickPoint.FromDate,
                                ToDate = networkMeasureatClickPoint.ToDate
                            };

                            // The reference point's measure comes from projecting its shape onto
                            // the click route, not from a stored attribute. The value is written
                            // back onto the CalibrationPoint.
                            cp.LRMMeasure = GetMAtPoint(networkMeasureatClickPoint.RouteGeometry, (IPoint)cp.Shape);

                            string displayValue;
                            // The display-field value fetched for this object id becomes the
                            // label. Without one, the computed measure rendered as text is the
                            // label.
                            if (displayValues.ContainsKey(cp.ObjectId))
                            {
                                displayValue = displayValues[cp.ObjectId].ToNullableString();
                            }
                            else
                            {
                                displayValue = cp.LRMMeasure.ToNullableString();
                            }

                            var calPointFromMeasure = cp.LRMMeasure.Value;
                            if (!(cp.NetworkId == networkMeasureatClickPoint.Network.NetworkId))
                            {
                                calPointFromMeasure = GetMAtPoint(networkMeasureatClickPoint.RouteGeometry, (IPoint)cp.Shape);        
                            }

                            // Each click measure yields one offset. A route passing the click
                            // location more than once therefore gets several strings, in the same
                            // order as its Measures.
                            foreach (var clickPointM in networkMeasureatClickPoint.Measures)
                            {
                                // The offset is the click measure minus the reference measure,
                                // passed through Round with _numDigits. Example: a click at 12.75
                                // and a reference at 10.5 labelled MP 10 give 2.25 and "MP 10 +
                                // 2.25"; a click at 9 gives -1.5 and "MP 10 - 1.5". An offset of
                                // zero is shown with a plus sign.
                                var relativeOffsetDifference = (clickPointM - calPointFromMeasure).Round(_numDigits);
                                var displayString = displayValue;
                                if (relativeOffsetDifference >= 0)
                                {
                                    displayString += " + " + relativeOffsetDifference;
                                }
                                else
                                {
                                    displayString += " - " + Math.Abs(relativeOffsetDifference);
                                }

                                measureRes.MeasureDisplayString.Add(displayString);
                                // The Measures of this result hold signed offsets from the
                                // reference point, not route measures.
                                measureRes.Measures.Add(relativeOffsetDifference);
                            }


                            resultList.Add(measureRes);

                        }
                    }
                   
                }
            }

            return resultList;
        }


        #endregion

        #region IMeasureIdentifier methods



        /// <summary>
        /// Determine measure, and identify any overlapping routes at provided search
        /// </summary>
        /// <param name="network"></param>
        /// <param name="percentAlong"></param>
        /// <returns></returns>
        public double GetMsAtDistanceOnCenterline(Network network, string routeId, IPolyline centerlineGeometry, double percentAlong, DateTime? temporalViewDate = null)
        {
            // NaN is returned for an empty centerline, and also when no point can be placed on it.
            if (centerlineGeometry.IsNullOrEmpty())
                return double.NaN;

            // percentAlong is passed with asRatio true: 0 is the start, 0.5 the midpoint and 1 the
            // end. In 3D mode the fraction applies to the 3D length.
            var crossOverCenterlineMsLocation = new PointClass();
            if (_use3D)
            {
                ((ICurve3D)centerlineGeometry).QueryPoint3D(esriSegmentExtension.esriNoExtension, percentAlong, true, crossOverCenterlineMsLocation);
            }
            else
            {
                centerlineGeometry.QueryPoint(esriSegmentExtension.esriNoExtension, percentAlong, true, crossOverCenterlineMsLocation);
            }

            if (crossOverCenterlineMsLocation.IsNullOrEmpty())
                return double.NaN;

            // A point's envelope has no area, so expanding it by the tolerance on each side makes
            // a square twice the tolerance wide; a tolerance of 0.005 gives a square 0.01 across.
            IEnvelope env = crossOverCenterlineMsLocation.Envelope;
            env.Expand(_lrsSearchTolerance, _lrsSearchTolerance, false);

            // The measure is read through a filter on routeId, so only that route's first finite
            // measure near this spot is returned, or NaN when none is found.
            IFeatureClass networkFeatureClass = DynamicFeatureClass.GetNetworkFeatureClass(_lrs, network);
            return IdentifyMeasureOnRoute(network, networkFeatureClass, env, routeId, temporalViewDate);
        }

        /// <summary>
        /// Gets the M for the closest point on the polyline to the supplied input point
        /// </summary>
        /// <param name="polyline"></param>
        /// <param name="point"></param>
        /// <returns></returns>
        public double GetMAtPoint(IPolyline polyline, IPoint point)
        {
            // A throwaway point receives the projected location, which callers of this overload do
            // not get back.
            var local = new PointClass();
            return GetMAtPoint(polyline, point, local);
        }


        public List<double> GetMsAtPoint(IPolyline polyline, IPoint point)
        {
            // Same as the single-measure overload, but returns every measure at the projected
            // distance, or null.
            var local = new PointClass();
            return GetMsAtPoint(polyline, point, local);
        }

        /// <summary>
        /// Gets the M for the closest point on the polyline to the supplied input point. Uses the outPoint to contain the closest point
        /// on the polyline
        /// </summary>
        /// <param name="polyline"></param>
        /// <param name="inPoint"></param>
        /// <param name="outPoint"></param>
        /// <returns></returns>
        public double GetMAtPoint(IPolyline polyline, IPoint inPoint, IPoint outPoint)
        {
            // NaN is the result for null or empty input, for a polyline that is not M-aware, and
            // for a projection that yields no point.
            double myM = double.NaN;
            if (polyline == null || polyline.IsEmpty || inPoint == null || inPoint.IsEmpty)
                return myM;

            double distanceAlongCurve = -1;
            // Only an M-aware polyline can supply measures; otherwise NaN is returned without any
            // projection.
            if (((IMAware)polyline).MAware)
            {
                // A null outPoint is replaced only locally, so a caller that passes null never
                // sees the projected location.
                if (outPoint == null)
                    outPoint = new PointClass();

                // Emptying outPoint first lets the IsNullOrEmpty check below detect a projection
                // that produced nothing.
                outPoint.SetEmpty();
                double distanceFromCurve = 0;
                bool bRightSide = false;
                // 3D projection needs the 3D setting and a Z-aware input with a numeric Z.
                // Otherwise the 2D overload runs; its side-of-line result is not used. No
                // extension is applied, so points beyond an end project onto that end.
                if (_use3D && ((IZAware)inPoint).ZAware && !double.IsNaN(inPoint.Z))
                {
                    ((ICurve3D)polyline).QueryPointAndDistance3D(esriSegmentExtension.esriNoExtension, inPoint, false, outPoint, ref distanceAlongCurve, ref distanceFromCurve);
                }
                else
                {
                    polyline.QueryPointAndDistance(esriSegmentExtension.esriNoExtension, inPoint, false, outPoint, ref distanceAlongCurve, ref distanceFromCurve, ref bRightSide);
                }

                if (!outPoint.IsNullOrEmpty())
                {
                    // The projected point's interpolated M is used directly when it is a number.
                    myM = outPoint.M;
                    if (double.IsNaN(myM))
                    {
                        // When that M is NaN, the measure is looked up by distance instead. A 3D
                        // distance is first converted to a 2D one because GetMsAtDistance works on
                        // the 2D length. It is then clamped to the length so a value just past the
                        // end still resolves.
                        if (_use3D)
                        {
                            distanceAlongCurve = LollipopUtils.Get2dDistance(polyline, distanceAlongCurve);
                        }
                        if (distanceAlongCurve > polyline.Length)
                            distanceAlongCurve = polyline.Length;

                        // GetMsAtDistance can return several measures where parts meet or measures
                        // jump. The loop keeps the last non-NaN one, so [NaN, 4.2, 7.0] gives 7.0,
                        // and an all-NaN array leaves NaN.
                        double[] resultM = ((IMSegmentation)polyline).GetMsAtDistance(distanceAlongCurve, false) as double[];
                        for (int i = 0; i < resultM.Length; i++)
                        {
                            if (double.IsNaN(resultM[i]))
                                continue;

                            myM = resultM[i];
                        }
                    }
                }
            }

            return myM;
        }

        /// <summary>
        /// Gets the M for the closest point on the polyline to the supplied input point. Uses the outPoint to contain the closest point
        /// on the polyline
        /// </summary>
        /// <param name="polyline"></param>
        /// <param name="inPoint"></param>
        /// <param name="outPoint"></param>
        /// <returns></returns>
        public List<double> GetMsAtPoint(IPolyline polyline, IPoint inPoint, IPoint outPoint)
        {
            // Returns null rather than an empty list for invalid input, for a polyline that is not
            // M-aware, and for a failed projection.
            if (polyline == null || polyline.IsEmpty || inPoint == null || inPoint.IsEmpty)
                return null;

            double distanceAlongCurve = -1;
            if (((IMAware)polyline).MAware)
            {
                if (outPoint == null)
                    outPoint = new PointClass();

                outPoint.SetEmpty();
                double distanceFromCurve = 0;
                bool bRightSide = false;
                if (_use3D && ((IZAware)inPoint).ZAware && !double.IsNaN(inPoint.Z))
                {
                    ((ICurve3D)polyline).QueryPointAndDistance3D(esriSegmentExtension.esriNoExtension, inPoint, false, outPoint, ref distanceAlongCurve, ref distanceFromCurve);
                }
                else
                {
                    polyline.QueryPointAndDistance(esriSegmentExtension.esriNoExtension, inPoint, false, outPoint, ref distanceAlongCurve, ref distanceFromCurve, ref bRightSide);
                }

                if (!outPoint.IsNullOrEmpty())
                {

                    // Unlike GetMAtPoint, measures always come from the distance lookup, and every
                    // value at that distance, NaN included, is returned in the order the geometry
                    // gives them.
                    if (_use3D)
                    {
                        distanceAlongCurve = LollipopUtils.Get2dDistance(polyline, distanceAlongCurve);
                    }
                    if (distanceAlongCurve > polyline.Length)
                        distanceAlongCurve = polyline.Length;

                    return (((IMSegmentation)polyline).GetMsAtDistance(distanceAlongCurve, false) as double[]).ToList();
                    
                }
            }

            return null;
        }

        

        /// <summary>
        /// Returns the projected point's M, plus the end measures for a zero-length route whose
        /// ends coincide with the input point. measures starts empty and distanceAlongCurve starts
        /// at -1, which is what a caller sees for a polyline that is not M-aware.
        /// </summary>
        public void GetMsAtPoint(IPolyline polyline, IPoint point, out List<double> measures, out double distanceAlongCurve)
        {
            measures = new List<double>();
            distanceAlongCurve = -1;
            if (((IMAware)polyline).MAware)
            {
                IPoint pointOutput = new PointClass();
                double distanceFromCurve = 0;
                bool bRightSide = false;
                if (_use3D && ((IZAware)point).ZAware && !double.IsNaN(point.Z))
                {
                    ((ICurve3D)polyline).QueryPointAndDistance3D(esriSegmentExtension.esriNoExtension, point, false, pointOutput, ref distanceAlongCurve, ref distanceFromCurve);
                }
                else
                {
                    polyline.QueryPointAndDistance(esriSegmentExtension.esriNoExtension, point, false, pointOutput, ref distanceAlongCurve, ref distanceFromCurve, ref bRightSide);
                }

                // The projected M is added even when it is NaN, so the list can hold a NaN entry.
                if (!pointOutput.IsNullOrEmpty())
                {
                    measures.Add(pointOutput.M);
                }

                //check if this is a 0-length route and return both from and to measures

                IRelationalOperator ro = (IRelationalOperator)polyline.FromPoint;
                // IRelationalOperator.Equals compares geometry, so the route's two ends and the
                // input point must all coincide. Only then are the measures at the route's length
                // added. The combined list is sorted ascending and duplicates are kept, so the
                // projected M may appear twice.
                if (ro.Equals(polyline.ToPoint) && ro.Equals(point))
                {
                    double[] resultMs = ((IMSegmentation)polyline).GetMsAtDistance(polyline.Length, false) as double[];
                    for (int i = 0; i < resultMs.Length; i++)
                    {
                        if (double.IsNaN(resultMs[i]))
                            continue;

                        measures.Add(resultMs[i]);
                    }
                    measures.Sort();
                }
            }
        }

        /// <summary>
        /// Gets the list of routes that intersect the incoming geometry, and returns a list of
        /// RouteLocations for any overlapping routes.
        /// </summary>
        /// <param name="networkFeatureClass"></param>
        /// <param name="searchEnvelope"></param>
        /// <returns></returns>
        public EnumRouteIdentifyResult2 Identify(Network network, IFeatureClass routeFeatureClass, IEnvelope searchEnvelope, string whereClause, DateTime? tvd, bool ignoreSpatialSearch, bool ignoreTVD)
        {
            // Returns null for a null or empty envelope or a null feature class. Otherwise it
            // returns a result collection, which may be empty.
            if (searchEnvelope == null || searchEnvelope.IsEmpty || routeFeatureClass == null)
                return null;

            using (var cReleaser = new ComReleaser())
            {
                IQueryFilter queryFilter;
                // With spatial search, routes must intersect the envelope and their shapes come
                // back in the envelope's spatial reference. Without it, only the where clause
                // filters rows, and the envelope still supplies the probe point and radius below.
                if (!ignoreSpatialSearch)
                {
                    var spatialFilter = new SpatialFilter();
                    spatialFilter.Geometry = searchEnvelope;
                    spatialFilter.SpatialRel = esriSpatialRelEnum.esriSpatialRelIntersects;
                    spatialFilter.WhereClause = whereClause;
                    spatialFilter.GeometryField = routeFeatureClass.ShapeFieldName;
                    spatialFilter.set_OutputSpatialReference(routeFeatureClass.ShapeFieldName, searchEnvelope.SpatialReference);

                    queryFilter = spatialFilter;
                }
                else
                {
                    queryFilter = new QueryFilter();
                    queryFilter.WhereClause = whereClause;
                }

                // The ComReleaser frees the filter and the cursor when the using block ends,
                // including when an exception leaves it early.
                cReleaser.ManageLifetime(queryFilter);

                // Unless ignoreTVD is set, a filter on the network's from-date and to-date fields
                // is added for tvd, built with the LRS workspace's database type.
                if (!ignoreTVD)
                {
                    var temporalViewDateImplementationWorkspace = new TemporalViewDateImplementation(network.FromDateFieldName, network.ToDateFieldName, tvd,
                                                    (_lrs.FeatureWorkspace as IWorkspace).GetDBMSType());
                    temporalViewDateImplementationWorkspace.AddTemporalFilter(queryFilter, false);
                }
                // The cursor is recycling, so one feature object is reused for each row. Shapes
                // kept in results are therefore taken with ShapeCopy.
                IFeatureCursor featureCursor = routeFeatureClass.Search(queryFilter, true);
                cReleaser.ManageLifetime(featureCursor);

                double xmin;
                double xmax;
                double ymin;
                double ymax;
                searchEnvelope.QueryCoords(out xmin, out ymin, out xmax, out ymax);

                // The probe point is the envelope centre and the search radius is its longer side.
                // An envelope from (0,0) to (10,4) probes (5,2) with radius 10, which reaches past
                // the envelope's corners.
                double xcent = (xmax + xmin) / 2;
                double ycent = (ymax + ymin) / 2;
                double maxRadius = Math.Max(ymax - ymin, xmax - xmin);

                IPoint point = new PointClass();
                point.PutCoords(xcent, ycent);
                point.SpatialReference = searchEnvelope.SpatialReference;

                EnumRouteIdentifyResult2 results = new EnumRouteIdentifyResult2();

                IFeature feature;
                double distAlongPoint = 0;

                // A missing route-id field makes every feature be skipped. Missing date fields
                // only leave the dates null.
                int fldRouteId = routeFeatureClass.Fields.FieldIndex(network.PersistedFeatureClassRouteIdFieldName);
                int fldFromDate = routeFeatureClass.Fields.FieldIndex(network.FromDateFieldName);
                int fldToDate = routeFeatureClass.Fields.FieldIndex(network.ToDateFieldName);

                while ((feature = featureCursor.NextFeature()) != null)
                {
                    IPolyline networkRoute = feature.Shape as IPolyline;
                    if (networkRoute.IsNullOrEmpty()) continue;
                    if (fldRouteId < 0) continue;

                    object routeId = feature.Value[fldRouteId];

                    // When MMin or MMax is NaN or infinite, the measure at the route's ends fills
                    // in, ordered so that min is not above max. From-M 40 and to-M 10 give min 10
                    // and max 40. Only the missing bound is replaced.
                    double routeMinMeasure = ((IMSegmentation)networkRoute).MMin;
                    double routeMaxMeasure = ((IMSegmentation)networkRoute).MMax;

                    //If either of multi min or max is not set, use from and to instead
                    if (routeMinMeasure.IsNaNOrInfinity() || routeMaxMeasure.IsNaNOrInfinity())
                    {
                        if (networkRoute.FromPoint != null && networkRoute.ToPoint != null)
                        {
                            var min = networkRoute.FromPoint.M;
                            var max = networkRoute.ToPoint.M;

                            if (min > max)
                            {
                                var temp = min;
                                min = max;
                                max = temp;
                            }
                            if (routeMinMeasure.IsNaNOrInfinity())
                                routeMinMeasure = min;

                            if (routeMaxMeasure.IsNaNOrInfinity())
                                routeMaxMeasure = max;
                        }
                    }

                    DateTime? fromDate = null;
                    DateTime? toDate = null;

                    if (fldFromDate > -1)
                        fromDate = feature.Value[fldFromDate].ToNullableDateTime();
                    if (fldToDate > -1)
                        toDate = feature.Value[fldToDate].ToNullableDateTime();

                    // Every location on this route within maxRadius of the probe point is
                    // enumerated, so a route that passes near the point twice yields two
                    // locations.
                    IEnumPointAndDistance enumPointDistance;
                    ((ICurve3)networkRoute).QueryPointsAndDistances(esriSegmentExtension.esriNoExtension, maxRadius, point, false, ref distAlongPoint, out enumPointDistance);

                    if (enumPointDistance != null)
                    {
                        enumPointDistance.Reset();
                        IPoint getPoint;
                        int partIndex;
                        int segmentIndex;
                        enumPointDistance.Next(out getPoint, out partIndex, out segmentIndex);

                        RouteMultiMeasurePointLocation locationOverlap = new RouteMultiMeasurePointLocation();
                        ((IRouteLocation)locationOverlap).RouteID = routeId;
                        ((IRouteLocation)locationOverlap).MeasureUnit = (esriUnits)network.UnitsOfMeasure;

                        locationOverlap.NetworkMeasure = new NetworkMeasures()
                        {
                            RouteId = routeId.ToString(),
                            Network = network,
                            RouteMinMeasure = routeMinMeasure,
                            RouteMaxMeasure = routeMaxMeasure,
                            FromDate = fromDate,
                            ToDate = toDate
                        };

                        // Each measure is rounded and added once, so locations that round to the
                        // same value give a single entry. Measure is overwritten on each pass and
                        // ends as the last one enumerated, which is the value the single-measure
                        // callers read.
                        while (getPoint != null)
                        {
                            var measure = getPoint.M.Round(_numDigits);
                            locationOverlap.Measure = measure;
                            if (!locationOverlap.NetworkMeasure.Measures.Contains(measure))
                                locationOverlap.NetworkMeasure.Measures.Add(measure);

                            enumPointDistance.Next(out getPoint, out partIndex, out segmentIndex);
                        }

                        // A route with no location inside the radius still gets a result, with an
                        // empty Measures list.
                        var overlap = new RouteIdentifyResult();
                        overlap.RouteGeometry = feature.ShapeCopy;
                        overlap.RouteLocation = locationOverlap;

                        // Duplicates are screened out by the result collection's own Contains
                        // comparison.
                        if (!results.Contains(overlap))
                        {
                            results.Add(overlap);
                        }
                    }
                }

                return results;
            }
        }


        /// <summary>
        /// Runs the same search as Identify, but through the layer's display features, so the
        /// layer's own definition query and display state decide which routes are considered. No
        /// where clause or temporal filter is added here, and null is returned for a layer that is
        /// not an IGeoFeatureLayer or has no feature class.
        /// </summary>
        public EnumRouteIdentifyResult2 IdentifyLayer(Network network, IFeatureLayer routeFeatureLayer, IEnvelope searchEnvelope)
        {
            if (searchEnvelope == null || searchEnvelope.IsEmpty || routeFeatureLayer == null || !(routeFeatureLayer is IGeoFeatureLayer) || routeFeatureLayer.FeatureClass == null)
                return null;

            using (var cReleaser = new ComReleaser())
            {
                var spatialFilter = new SpatialFilter();
                spatialFilter.Geometry = searchEnvelope;
                spatialFilter.SpatialRel = esriSpatialRelEnum.esriSpatialRelIntersects;
                spatialFilter.GeometryField = routeFeatureLayer.FeatureClass.ShapeFieldName;
                spatialFilter.set_OutputSpatialReference(routeFeatureLayer.FeatureClass.ShapeFieldName, searchEnvelope.SpatialReference);

                cReleaser.ManageLifetime(spatialFilter);

                // The recycling display cursor reuses one feature object per row; ShapeCopy below
                // keeps each stored route shape separate.
                IFeatureCursor featureCursor = ((IGeoFeatureLayer)routeFeatureLayer).SearchDisplayFeatures(spatialFilter, true);
                cReleaser.ManageLifetime(featureCursor);

                double xmin;
                double xmax;
                double ymin;
                double ymax;
                searchEnvelope.QueryCoords(out xmin, out ymin, out xmax, out ymax);

                double xcent = (xmax + xmin) / 2;
                double ycent = (ymax + ymin) / 2;
                // The centre and radius follow the same rule as in Identify: the radius is the
                // envelope's longer side.
                double maxRadius = Math.Max(ymax - ymin, xmax - xmin);

                IPoint point = new PointClass();
                point.PutCoords(xcent, ycent);
                point.SpatialReference = searchEnvelope.SpatialReference;

                EnumRouteIdentifyResult2 results = new EnumRouteIdentifyResult2();

                IFeature feature;
                double distAlongPoint = 0;

                int fldRouteId = routeFeatureLayer.FeatureClass.Fields.FieldIndex(network.PersistedFeatureClassRouteIdFieldName);
                int fldFromDate = routeFeatureLayer.FeatureClass.Fields.FieldIndex(network.FromDateFieldName);
                int fldToDate = routeFeatureLayer.FeatureClass.Fields.FieldIndex(network.ToDateFieldName);

                while ((feature = featureCursor.NextFeature()) != null)
                {
                    IPolyline networkRoute = feature.Shape as IPolyline;
                    if (networkRoute.IsNullOrEmpty()) continue;
                    if (fldRouteId < 0) continue;

                    object routeId = feature.Value[fldRouteId];

                    // Missing MMin or MMax values are filled from the end points' M values exactly
                    // as in Identify.
                    double routeMinMeasure = ((IMSegmentation)networkRoute).MMin;
                    double routeMaxMeasure = ((IMSegmentation)networkRoute).MMax;

                    //If either of multi min or max is not set, use from and to instead
                    if (routeMinMeasure.IsNaNOrInfinity() || routeMaxMeasure.IsNaNOrInfinity())
                    {
                        if (networkRoute.FromPoint != null && networkRoute.ToPoint != null)
                        {
                            var min = networkRoute.FromPoint.M;
                            var max = networkRoute.ToPoint.M;

                            if (min > max)
                            {
                                var temp = min;
                                min = max;
                                max = temp;
                            }
                            if (routeMinMeasure.IsNaNOrInfinity())
                                routeMinMeasure = min;

                            if (routeMaxMeasure.IsNaNOrInfinity())
                                routeMaxMeasure = max;
                        }
                    }

                    DateTime? fromDate = null;
                    DateTime? toDate = null;

                    if (fldFromDate > -1)
                        fromDate = feature.Value[fldFromDate].ToNullableDateTime();
                    if (fldToDate > -1)
                        toDate = feature.Value[fldToDate].ToNullableDateTime();

                    IEnumPointAndDistance enumPointDistance;
                    ((ICurve3)networkRoute).QueryPointsAndDistances(esriSegmentExtension.esriNoExtension, maxRadius, point, false, ref distAlongPoint, out enumPointDistance);

                    if (enumPointDistance != null)
                    {
                        enumPointDistance.Reset();
                        IPoint getPoint;
                        int partIndex;
                        int segmentIndex;
                        enumPointDistance.Next(out getPoint, out partIndex, out segmentIndex);

                        RouteMultiMeasurePointLocation locationOverlap = new RouteMultiMeasurePointLocation();
                        ((IRouteLocation)locationOverlap).RouteID = routeId;
                        ((IRouteLocation)locationOverlap).MeasureUnit = (esriUnits)network.UnitsOfMeasure;

                        locationOverlap.NetworkMeasure = new NetworkMeasures()
                        {
                            RouteId = routeId.ToString(),
                            Network = network,
                            RouteMinMeasure = routeMinMeasure,
                            RouteMaxMeasure = routeMaxMeasure,
                            FromDate = fromDate,
                            ToDate = toDate
                        };

                        // Measures are rounded, added once each, and the last one becomes Measure,
                        // matching Identify.
                        while (getPoint != null)
                        {
                            var measure = getPoint.M.Round(_numDigits);
                            locationOverlap.Measure = measure;
                            if (!locationOverlap.NetworkMeasure.Measures.Contains(measure))
                                locationOverlap.NetworkMeasure.Measures.Add(measure);

                            enumPointDistance.Next(out getPoint, out partIndex, out segmentIndex);
                        }

                        var overlap = new RouteIdentifyResult();
                        overlap.RouteGeometry = feature.ShapeCopy;
                        overlap.RouteLocation = locationOverlap;

                        if (!results.Contains(overlap))
                        {
                            results.Add(overlap);
                        }
                    }
                }

                return results;
            }
        }

        /// <summary>
        /// Runs Identify once per network with spatial search on and the temporal filter skipped.
        /// Networks and feature classes are paired by index, so networkFeatureClasses needs at
        /// least as many entries as networks. A repeated network key keeps only its later result.
        /// </summary>
        public Dictionary<Network, EnumRouteIdentifyResult2> Identify(List<Network> networks, List<IFeatureClass> networkFeatureClasses, IEnvelope searchEnvelope, string whereClause)
        {
            var networkKeys = new Dictionary<Network, EnumRouteIdentifyResult2>();
            for (int i = 0; i < networks.Count; i++)
            {
                var network = networks[i];
                var fc = networkFeatureClasses[i];
                var resultsGeometries = Identify(network, fc, searchEnvelope, whereClause, null, false, true);
                networkKeys[network] = resultsGeometries;
            }

            return networkKeys;
        }



        /// <summary>
        /// </summary>
        /// <param name="network"></param>
        /// <param name="networkFeatureClass"></param>
        /// <param name="searchEnvelope"></param>
        public void IdentifyMeasure(Network network, IFeatureClass routeFeatureClass, IEnvelope searchEnvelope, DateTime? tvd, out string routeId, out double measure)
        {
            // The outputs start as an empty route id and NaN, which is what the caller receives
            // when nothing is found.
            routeId = "";
            measure = double.NaN;
            if (routeFeatureClass == null || searchEnvelope == null)
                return;

            // No where clause is given, so every route intersecting the envelope at tvd is a
            // candidate. The first result with a finite Measure, in cursor order, supplies both
            // outputs.
            var results = Identify(network, routeFeatureClass, searchEnvelope, "", tvd, false, false);
            if (results == null || results.Count == 0)
                return;

            IRouteLocation resultRouteLocation;
            IGeometry resultLineFeatureGeometry;
            results.Next(out resultRouteLocation, out resultLineFeatureGeometry);
            while (resultRouteLocation != null)
            {
                if (!((IRouteMeasurePointLocation)resultRouteLocation).Measure.IsNaNOrInfinity())
                {
                    routeId = resultRouteLocation.RouteID.ToString();
                    measure = ((IRouteMeasurePointLocation)resultRouteLocation).Measure;
                    break;
                }
            
                results.Next(out resultRouteLocation, out resultLineFeatureGeometry);
            }

            results = null;
        }

        /// <summary>
        /// Returns the first finite Measure of the named route near the envelope at tvd, or NaN.
        /// The route id is passed through Enquote with the field's string-type flag before it goes
        /// into the where clause.
        /// </summary>
        public double IdentifyMeasureOnRoute(Network network, IFeatureClass routeFeatureClass, IEnvelope searchEnvelope, string routeId, DateTime? tvd)
        {
            if (routeFeatureClass == null || searchEnvelope == null)
                return double.NaN;

            bool isStringFieldType = routeFeatureClass.Fields.IsStringFieldType(network.PersistedFeatureClassRouteIdFieldName);
            string forceRouteidFilter = network.PersistedFeatureClassRouteIdFieldName + " = " + routeId.Enquote(isStringFieldType);

            var results = Identify(network, routeFeatureClass, searchEnvelope, forceRouteidFilter, tvd, false, false);
            if (results == null || results.Count == 0)
                return double.NaN;

            IRouteLocation resultRouteLocation;
            IGeometry resultLineFeatureGeometry;
            results.Next(out resultRouteLocation, out resultLineFeatureGeometry);

            // Only the first result with a finite Measure counts; later overlapping features of
            // the same route are ignored.
            double measure = double.NaN;
            while (resultRouteLocation != null)
            {
                if (!((IRouteMeasurePointLocation)resultRouteLocation).Measure.IsNaNOrInfinity())
                {
                    measure = ((IRouteMeasurePointLocation)resultRouteLocation).Measure;
                    break;
                }

                results.Next(out resultRouteLocation, out resultLineFeatureGeometry);
            }

            results.Clear(true);
            results = null;

            return measure;
        }

        /// <summary>
        /// Collects every measure from every matching feature of the route. A route stored as
        /// several features, or passing the envelope twice, contributes several values. NaN and
        /// infinite values are dropped, and an empty list, never null, is returned.
        /// </summary>
        public List<double> IdentifyMeasuresOnRoute(Network network, IFeatureClass routeFeatureClass, IEnvelope searchEnvelope, string routeId, DateTime? tvd)
        {
            var ms = new List<double> ();

            if (routeFeatureClass == null || searchEnvelope == null)
                return ms;

            bool isStringFieldType = routeFeatureClass.Fields.IsStringFieldType(network.PersistedFeatureClassRouteIdFieldName);
            string forceRouteidFilter = network.PersistedFeatureClassRouteIdFieldName + " = " + routeId.Enquote(isStringFieldType);

            var results = Identify(network, routeFeatureClass, searchEnvelope, forceRouteidFilter, tvd, false, false);
            if (results == null || results.Count == 0)
                return ms;

            IRouteLocation resultRouteLocation;
            IGeometry resultLineFeatureGeometry;
            results.Next(out resultRouteLocation, out resultLineFeatureGeometry);

            while (resultRouteLocation != null)
            {
                // Only multi-measure locations carry a measure list, so any other location type
                // contributes nothing.
                if (resultRouteLocation is RouteMultiMeasurePointLocation)
                {
                    ms.AddRange(((RouteMultiMeasurePointLocation)resultRouteLocation).NetworkMeasure.Measures);
                }

                results.Next(out resultRouteLocation, out resultLineFeatureGeometry);
            }

            return ms.Where(m => m.IsNaNOrInfinity()==false).ToList();
        }


        /// <summary>
        /// Reads MMin and MMax from the first non-empty shape of the route in effect at tvd. Both
        /// outputs stay NaN when no such feature exists.
        /// </summary>
        public void GetRouteMinMaxMeasures(IFeatureClass networkFeatureClass, Network network, string routeId, DateTime? tvd, out double minMeasure, out double maxMeasure)
        {
            using (var cReleaser = new ComReleaser())
            {
                minMeasure = double.NaN;
                maxMeasure = double.NaN;
                bool isStringFieldType = networkFeatureClass.Fields.IsStringFieldType(network.PersistedFeatureClassRouteIdFieldName);
                string routeString = network.PersistedFeatureClassRouteIdFieldName + " = " + routeId.Enquote(isStringFieldType);

                IQueryFilter queryFilter = new QueryFilter();
                cReleaser.ManageLifetime(queryFilter);
                queryFilter.WhereClause = routeString;

                TemporalViewDateImplementation tvdQuery = new TemporalViewDateImplementation(network.FromDateFieldName, network.ToDateFieldName, tvd,
                                                                                             _lrs.FeatureWorkspace as IWorkspace);

                tvdQuery.AddTemporalFilter(queryFilter, false);

                // Only the shape field is fetched because only the geometry's measure range is
                // read.
                queryFilter.SubFields = networkFeatureClass.ShapeFieldName;

                IFeatureCursor queryCursor = networkFeatureClass.Search(queryFilter, true);
                cReleaser.ManageLifetime(queryCursor);

                IFeature queryFeature = null;
                cReleaser.ManageLifetime(queryFeature);
                // The first feature with a non-empty shape ends the loop, so any later features of
                // the same route are not consulted.
                while ((queryFeature = queryCursor.NextFeature()) != null)
                {
                    if (queryFeature.Shape != null && !queryFeature.Shape.IsEmpty)
                    {
                        IMSegmentation routeGeometry = (IMSegmentation)queryFeature.Shape;
                        minMeasure = routeGeometry.MMin;
                        maxMeasure = routeGeometry.MMax;

                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Identifies the measures for the referencepoint FC specified in lrs metadata. Used only during calabration management to identify
        /// if the clicked point is a calibration point. If yes, we return the network measures for the calibration point. If there are no FC specified in the metadata nor there ano Descriptor Associations, then just 
        /// the clicked point are returned.
        /// </summary>
        /// <param name="routeLayer"></param>
        /// <param name="clickpoint"></param>
        /// <param name="tolerance"></param>
        /// <returns></returns>
        public List<NetworkMeasures> IdentifyReferenceOffsetMeasures(ReferenceOffsetIdentifyProperties referenceOffsetProperties, Lrs featureLayerLrs, NetworkMeasures networkMeasureAtClickPoint, IPoint clickPoint, double tolerance = .001)
        {
            // Null, rather than an empty list, signals missing properties, a route whose MMin and
            // MMax are both NaN, an invalid click route, or no reference points near the route.
            if (referenceOffsetProperties == null)
                return null;
            double m1 = (networkMeasureAtClickPoint.RouteGeometry as IMSegmentation).MMin;
            double m2 = (networkMeasureAtClickPoint.RouteGeometry as IMSegmentation).MMax;
            if (Double.IsNaN(m1) && Double.IsNaN(m2))
                return null;


            // verify have valid route...
            if (networkMeasureAtClickPoint.RouteGeometry.IsNullOrEmpty() ||
                 string.IsNullOrWhiteSpace(networkMeasureAtClickPoint.RouteId) ||
                 networkMeasureAtClickPoint.Measures.IsEmpty())
            {
                return null;
            }

            // The reference points count as the LRS calibration points only when both the
            // workspace and the feature class are the same objects; == on these interface
            // references compares references.
            bool isCalibrationPointFC = (featureLayerLrs.FeatureWorkspace as IWorkspace) == (referenceOffsetProperties.PointFeatureClass as IDataset).Workspace &&
                                        featureLayerLrs.CalibrationPointFeatureClass == referenceOffsetProperties.PointFeatureClass;


            // Only calibration points are read for a route-id field. Points from any other class
            // take the click route's id.
            int fromRouteIdfldIndex = isCalibrationPointFC ? featureLayerLrs.CalibrationPointFeatureClass.Fields.FieldIndex(featureLayerLrs.FieldNames.CalibrationPoint.RouteId) : -1;
            // A display field that is not found gives -1, and then every label falls back to the
            // computed measure.
            int displayValueIndex = referenceOffsetProperties.PointFeatureClass.Fields.FieldIndex(referenceOffsetProperties.DisplayFieldName);

            ISpatialFilter pointSp = new SpatialFilterClass();
            // The search area is the whole route's envelope grown by tolerance, not an area around
            // the click point. Every reference point near any part of the route is fetched, and
            // the one nearest the click along the route is chosen later.
            var clickPointBufferEnvelope = networkMeasureAtClickPoint.RouteGeometry.Envelope;
            clickPointBufferEnvelope.Expand(tolerance, tolerance, false);
            pointSp.Geometry = clickPointBufferEnvelope;
            pointSp.SpatialRel = esriSpatialRelEnum.esriSpatialRelIntersects;
            pointSp.WhereClause = referenceOffsetProperties.WhereClause;

            IFeatureCursor pointCursor = referenceOffsetProperties.PointFeatureClass.Search(pointSp, true);

            IFeature calPointFeature;

            List<CalibrationPoint> calibrationPoints = new List<CalibrationPoint>();

            Hashtable displayValues = new Hashtable();
            while ((calPointFeature = pointCursor.NextFeature()) != null)
            {
                CalibrationPoint calPoint = new CalibrationPoint();
                // Labels are keyed by object id, so a feature without one cannot have a label and
                // its ObjectId keeps the CalibrationPoint default.
                if (calPointFeature.HasOID)
                {
                    calPoint.ObjectId = calPointFeature.OID;

                    if (displayValueIndex > -1)
                    {
                        displayValues.Add(calPointFeature.OID, calPointFeature.Value[displayValueIndex].ToNullableString());
                    }
                }
                calPoint.Shape = calPointFeature.ShapeCopy;
                if (fromRouteIdfldIndex > -1)
                {
                    calPoint.RouteId = calPointFeature.Value[fromRouteIdfldIndex].ToNullableString();
                }
                else
                {
                    calPoint.RouteId = networkMeasureAtClickPoint.RouteId;
                }

                // Every point is tagged with the click network's id, whatever class it came from.
                calPoint.NetworkId = networkMeasureAtClickPoint.Network.NetworkId;
                calibrationPoints.Add(calPoint);
            }

            // The cursor and filter are released here by hand because this method uses no
            // ComReleaser.
            pointCursor.FinalReleaseComObject();
            pointSp.FinalReleaseComObject();

            if (calibrationPoints.Count == 0)
                return null;

            var resultList = new List<NetworkMeasures>();

            // The helper's list may be empty, in which case an empty list, not null, is returned.
            resultList.AddRange(getReferenceOffsetLocation(clickPoint, referenceOffsetProperties, networkMeasureAtClickPoint, calibrationPoints, tolerance, isCalibrationPointFC, displayValues));

            return resultList;
        }

        #endregion
    }
}
