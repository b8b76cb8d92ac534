using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.esriSystem;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.RouteCalibration;
using ESRI.Solutions.AdvancedLRS.Core.Utils;

namespace ESRI.Solutions.AdvancedLRS.Core
{
    public class RouteCalibrator
    {
        /// <summary>
        /// Holds two neighbouring projected calibration points whose distances along the route fall
        /// within the rounded XY tolerance; handleClosedLoops uses it to find the point pair
        /// sitting at the shared start/end of a closed line.
        /// </summary>
        private class CalibrationPointPair
        {
            // The names in this class reflect the original order of the points. They may not be the same when
            // the route measures are descending.
            public InMemoryCP FirstCalibrationPoint;
            public InMemoryCP NextCalibrationPoint;
        }

        /// <summary>
        /// Search radius for matching calibration points to the route; it is also passed as the
        /// CalibrateByDistance tolerance, used by DuplicateExists, and doubled to place shifted
        /// points near the ends of closed loops.
        /// </summary>
        private readonly double _searchTolerance = 0;
        /// <summary>
        /// Five times the spatial reference XY tolerance; duplicate checks divide it back by 5, and
        /// cleanupEquationPoints pushes an overlapping point this far along the line. It stays 0
        /// when no Lrs is given.
        /// </summary>
        private readonly double _xyTolerance = 0;
        /// <summary>
        /// Tolerance handed to RouteGeometry.CalibratePolylineByDistance3D; it keeps 0.0001 only
        /// when there is no spatial reference, otherwise it becomes 2 divided by the XY units
        /// value.
        /// </summary>
        private readonly double _gTolerance = 0.0001;
        /// <summary>
        /// Measure tolerance; handleClosedLoops offsets synthetic end points by 1.1 times this
        /// value so the two ends of a closed loop get different Ms. It stays 0 without a spatial
        /// reference.
        /// </summary>
        private readonly double _mTolerance;
        /// <summary>
        /// Single Z-aware point reused as the output of QueryPoint calls, so a value read from it
        /// must be copied before the next query overwrites it; handleClosedLoops stores a Clone for
        /// that reason.
        /// </summary>
        private IPoint _outPoint;

        public double SearchTolerance
        {
            get { return _searchTolerance; }
        }

        /// <summary>
        /// A non-positive searchTolerance becomes 0. With a valid spatial reference the tolerances
        /// are rebuilt from it. Example: XYTolerance 0.001 gives search 0.002 and XY 0.005, 3 + 2 =
        /// 5 rounding digits, and a rounded XY tolerance of 0.005.
        /// </summary>
        public RouteCalibrator(Lrs lrs, double searchTolerance = -1)
        {
            // The caller's value survives only when no spatial reference below replaces it.
            _searchTolerance = (searchTolerance > 0)
                ? searchTolerance
                : 0;

            if (lrs != null)
            {
                // The same spatial reference is stamped on every point built by CreatePoint and
                // getEnumVertex, so relational Equals tests compare in the centerline's coordinate
                // system.
                _spatialReference = lrs.CenterlineFeatureClass.GetSpatialReference();
                if (_spatialReference != null)
                {
                    double falseX, falseY, units = 0;
                    var sr = (ISpatialReferenceTolerance)_spatialReference;
                    // Valid tolerances are taken directly; the else branch builds a standard
                    // tolerance from the resolution units instead.
                    if (sr.XYToleranceValid == esriSRToleranceEnum.esriSRToleranceOK)
                    {
                        _searchTolerance = 2.0 * sr.XYTolerance;
                        _xyTolerance = 5.0 * sr.XYTolerance;
                        _mTolerance = sr.MTolerance; // For now
                    }
                    else
                    {
                        // The fallback base tolerance is 10 divided by the XY units value, with 0
                        // replaced by 1 so the division stays finite. Example: units 1000 gives
                        // 0.01, so search 0.02 and XY 0.05.
                        _spatialReference.GetFalseOriginAndUnits(out falseX, out falseY, out units);
                        if (units == 0)
                            units = 1.0;
                        var meterBasedStandardTolerance = 10.0 / units;
                        _searchTolerance = 2.0 * meterBasedStandardTolerance;
                        _xyTolerance = 5.0 * meterBasedStandardTolerance; // This actually becomes 5/2*XY in calibration points
                        double mFalseOrigin, mUnits;
                        _spatialReference.GetMFalseOriginAndUnits(out mFalseOrigin, out mUnits);
                        // The M tolerance is derived the same way, from the M units.
                        _mTolerance = 10.0 / mUnits; // For now
                    }

                    // Both branches read the units again for _gTolerance; example: units 10000
                    // gives 2 / 10000 = 0.0002.
                    _spatialReference.GetFalseOriginAndUnits(out falseX, out falseY, out units);
                    _gTolerance = 2.0 / units;
                }

                // The digit count rounds every distance comparison in this class;
                // numberDecimalPlaces(0.002) is 3, so distances are rounded to 5 decimals, and the
                // count is capped at 7. Without an Lrs it stays 0, so distances round to whole
                // units.
                _numberOfSignificantDigits = numberDecimalPlaces(_searchTolerance) + 2;
                if (_numberOfSignificantDigits > 7)
                {
                    _numberOfSignificantDigits = 7;
                }
            }

            // Rounded once here so it can be compared directly with rounded distance differences
            // in the sort and closed-loop code.
            _roundedXYTolerance = Math.Round(_xyTolerance, _numberOfSignificantDigits);
            // The scratch point is made Z-aware with Z 0 before any query writes into it.
            _outPoint = new PointClass();
            ((IZAware)_outPoint).ZAware = true;
            _outPoint.Z = 0;
        }

        /// <summary>
        /// Returns null for a null or empty route. When there are fewer than two calibration
        /// points, it returns the same polyline with its Ms cleared. After any exception it logs
        /// and returns the input, which may already be partly modified. Otherwise the result is
        /// either the input object calibrated in place or a new union of calibrated parts.
        /// </summary>
        public IGeometry CalibrateRouteCustom(IPolyline routePolyline, List<CalibrationPointLight> calibrationPoints)
        {
            if (routePolyline.IsNullOrEmpty())
            {
                return null;
            }

            // The route must be M-aware before Ms can be dropped or written.
            var routeIMAware = routePolyline as IMAware;
            if (routeIMAware != null && !routeIMAware.MAware)
            {
                routeIMAware.MAware = true;
            }

            // Clears any existing Ms so the result depends only on the supplied calibration
            // points; the early returns below therefore give back a route without measures.
            routePolyline.DropMs();

            // Two points are the minimum needed to define a measure rate along the line.
            if (calibrationPoints.IsEmpty() || calibrationPoints.Count < 2)
            {
                return routePolyline;
            }

            try
            {
                var inputGeomCol = routePolyline as IGeometryCollection;

                if (inputGeomCol == null)
                    return routePolyline;

                // One path: first try the lollipop split, then the plain or self-closing
                // calibration.
                if (inputGeomCol.GeometryCount == 1) // Single part geometry
                {
                    IPolyline stick;
                    IPolyline loop;
                    bool startsOnStick;
                    // Splits a one-path lollipop into a stick and a loop; startsOnStick tells
                    // whether the path begins on the stick. Each piece is calibrated on its own so
                    // the junction can carry a single interpolated measure.
                    if (LollipopUtils.IsSinglePartLollipop(routePolyline, out stick, out loop, out startsOnStick))
                    {
                        CalibrateLollipop(stick, loop, startsOnStick, calibrationPoints);
                        var stickGeom = stick as ISegmentCollection;
                        if (stickGeom != null)
                        {
                            // The loop's segments are appended to the stick, so the returned
                            // object is the stick polyline extended by the loop. This result is
                            // not reoriented by M.
                            stickGeom.AddSegmentCollection(loop as ISegmentCollection);
                        }
                        return stick;
                    }

                    bool isSelfclosingLoop = LollipopUtils.IsSelfclosingLoop(routePolyline);
                    // The self-closing flag makes calibrateGeometry skip Simplify, drop extra Ms
                    // at the start point and remove the auxiliary closing vertex afterwards.
                    var resultGeometry = calibrateGeometry(routePolyline, calibrationPoints, isSelfclosingLoop);
                    //for non loop geometries set Ms to be ascendted from FromPoint to ToPoint
                    if (!isSelfclosingLoop)
                    {
                        ((IMSegmentation3)resultGeometry).OrientByMs();
                    }

                    return resultGeometry;
                }

                // An empty clone keeps the route's spatial reference and awareness flags; each
                // path is copied into a clone of it so every part is calibrated as its own
                // single-path polyline.
                var emptyPolyline = (routePolyline as IClone).Clone() as IPolyline;
                emptyPolyline.SetEmpty();

                bool isSingleLollipop = false;
                var singlePartPolylines = new List<IPolyline>();
                for (int i = 0; i < inputGeomCol.GeometryCount; i++)
                {
                    var partPolyline = emptyPolyline.Clone();
                    var path = inputGeomCol.Geometry[i] as IPath;
                    var partGeomCol = partPolyline as IGeometryCollection;
                    object missing1 = Type.Missing;
                    object missing2 = Type.Missing;
                    if (partGeomCol != null)
                    {
                        partGeomCol.AddGeometry(path, ref missing1, ref missing2);
                    }

                    // Tests the last two paths: this path is a stick whose end equals both ends of
                    // a closed final path. The pair is calibrated together as a lollipop, and i++
                    // skips the loop. With exactly two paths this test runs before the loop-first
                    // test at i == 0.
                    if (i == inputGeomCol.GeometryCount - 2)
                    {
                        // Stick followed by a closed loop
                        var lastPath = inputGeomCol.Geometry[i + 1] as IPath;
                        var pathEnd = (IRelationalOperator)path.ToPoint;
                        if (lastPath.IsClosed && pathEnd.Equals(lastPath.FromPoint) && pathEnd.Equals(lastPath.ToPoint))
                        {
                            isSingleLollipop = true;
                            var loopPolyline = emptyPolyline.Clone();
                            missing1 = Type.Missing;
                            missing2 = Type.Missing;
                            (loopPolyline as IGeometryCollection).AddGeometry(lastPath, ref missing1, ref missing2);
                            CalibrateLollipop(partPolyline, loopPolyline, true, calibrationPoints);
                            singlePartPolylines.Add(partPolyline);
                            singlePartPolylines.Add(loopPolyline);
                            i++;
                            continue;
                        }
                    }

                    // Tests the first two paths: a closed first path whose end also starts the
                    // next path is a loop followed by its stick, calibrated with startsOnStick
                    // false. The second path is then skipped.
                    if (i == 0)
                    {
                        // Closed loop followed by a stick
                        var nextPath = inputGeomCol.Geometry[i + 1] as IPath;
                        var pathEnd = (IRelationalOperator)path.ToPoint;
                        if (path.IsClosed && pathEnd.Equals(path.FromPoint) && pathEnd.Equals(nextPath.FromPoint))
                        {
                            isSingleLollipop = true;
                            var stickPolyline = emptyPolyline.Clone();
                            missing1 = Type.Missing;
                            missing2 = Type.Missing;
                            (stickPolyline as IGeometryCollection).AddGeometry(nextPath, ref missing1, ref missing2);
                            CalibrateLollipop(partPolyline, stickPolyline, false, calibrationPoints);
                            singlePartPolylines.Add(partPolyline);
                            singlePartPolylines.Add(stickPolyline);
                            i++;
                            continue;
                        }
                    }

                    // Any other path is calibrated as an open line using only the calibration
                    // points within search tolerance of that path.
                    var calibratedPolyline = calibrateGeometry(partPolyline, calibrationPoints, false);
                    singlePartPolylines.Add(calibratedPolyline as IPolyline);
                }

                // The calibrated parts are merged with the route's spatial reference; the third
                // argument is false when a lollipop pair was found. OrientByMs then makes measures
                // increase from the start of the result.
                var route = RouteGeometry.UnionPolylinesFast(singlePartPolylines, routePolyline.SpatialReference, !isSingleLollipop, false);
                ((IMSegmentation3)route).OrientByMs();
                return route;
            }
            catch (Exception ex)
            {
                // The message and stack trace go to the log; the caller gets the input route back.
                Logger.Error("Calibration: Error generating shape. " + ex.Message + ex.StackTrace);
            }

            return routePolyline;
        }

        /// <summary>
        /// polyline1 is the first piece in route order (the stick when startsOnStick is true, else
        /// the loop) and polyline2 the second. Both are calibrated in place. It returns early,
        /// leaving the Ms cleared, when a piece lacks enough points, and it can remove entries and
        /// change Ms in the caller's calibrationPoints list.
        /// </summary>
        private void CalibrateLollipop(IPolyline polyline1, IPolyline polyline2, bool startsOnStick,
            List<CalibrationPointLight> calibrationPoints)
        {
            // According to information here (https://s3-eu-west-1.amazonaws.com/pfigshare-u-files/3706579/ArcGIS_Measurements_Explained.pdf)
            // IMSegmentation3::CalibrateByDistance works stably on simple geometries only 
            var topoOper = polyline1 as ITopologicalOperator2;
            // Simplify runs only when the geometry is not already flagged simple.
            if (!topoOper.IsKnownSimple)
            {
                topoOper.Simplify();
            }

            topoOper = polyline2 as ITopologicalOperator2;
            if (!topoOper.IsKnownSimple)
            {
                topoOper.Simplify();
            }

            // The 3D decision comes from the first piece and is applied to both.
            bool use3D = polyline1.Supports3D();
            // Duplicates at the first piece's start keep the lowest M, and duplicates at the
            // second piece's end keep the highest, before projection.
            ExcludeDupCalibrationPointsForLollipop(calibrationPoints, polyline1.FromPoint, polyline2.ToPoint);

            double lollipop1Len;
            // bHandleClosedLoops is false here, so the loop gets no closed-loop point insertion;
            // the junction measure is handled explicitly below instead.
            var lollipop1CalibrationPoints = FilterAndSortCalibrationPointsByDistanceAlongCurve(polyline1, calibrationPoints, use3D, out lollipop1Len, false, true);

            double lollipop2Len;
            var lollipop2CalibrationPoints = FilterAndSortCalibrationPointsByDistanceAlongCurve(polyline2, calibrationPoints, use3D, out lollipop2Len, false, true);

            if (startsOnStick)
            {
                // A stick-first lollipop needs two points on the stick and one on the loop, and a
                // loop-first one needs the reverse. The piece with one point gets its second point
                // at the junction below.
                if (lollipop1CalibrationPoints.Count < 2 || lollipop2CalibrationPoints.Count < 1)
                {
                    return;
                }
            }
            else
            {
                if (lollipop1CalibrationPoints.Count < 1 || lollipop2CalibrationPoints.Count < 2)
                {
                    return;
                }
            }

            // After this step the variables below point at the cleaned lists, so points added to
            // them are the ones passed to FixSegmentIndex and calibration.
            var cleanedUpLollipop1CalibrationPoints = cleanupEquationPoints(lollipop1CalibrationPoints, polyline1, lollipop1Len, use3D);
            var cleanedUpLollipop2CalibrationPoints = cleanupEquationPoints(lollipop2CalibrationPoints, polyline2, lollipop2Len, use3D);

            lollipop1CalibrationPoints = cleanedUpLollipop1CalibrationPoints;
            lollipop2CalibrationPoints = cleanedUpLollipop2CalibrationPoints;

            // Need to add calc Ms for loop's Start/End and copy it to appropriate CP
            if (startsOnStick)
            {
                double? loopStartM;
                // The junction measure is interpolated between the nearest points on each side. If
                // no such pair exists, the fallback uses the first stick point and the first loop
                // point weighted by piece length. Example: Ms 0 and 10 with lengths 30 and 70 give
                // 0 + 10 * 30 / 100 = 3.
                CalculateLoopStartM(polyline1, polyline2, calibrationPoints, use3D, out loopStartM);
                if (!loopStartM.HasValue)
                {
                    double stickEndM = lollipop1CalibrationPoints[0].Measure;
                    double loopEndM = lollipop2CalibrationPoints[0].Measure;
                    loopStartM = stickEndM + (loopEndM - stickEndM) * lollipop1Len / (lollipop1Len + lollipop2Len);
                }

                // If the first loop point sits on the loop's closing point, it is split in two. A
                // copy at the loop length keeps the given measure, and the original moves to
                // distance 0 with the junction measure, so the loop runs from the junction M to
                // the given M.
                var loopStart = lollipop2CalibrationPoints[0];
                var loopStartPoint = CreatePoint(loopStart);
                if (((IRelationalOperator)polyline2.ToPoint).Equals(loopStartPoint))
                {
                    // Extend Loop
                    lollipop2CalibrationPoints.Add(new InMemoryCP()
                    {
                        X = loopStart.X,
                        Y = loopStart.Y,
                        Z = loopStart.Z,
                        Distance = lollipop2Len,
                        Measure = loopStart.Measure,
                        Segment = ((ISegmentCollection)polyline2).SegmentCount - 1 // Point will be located on previous geometry segment
                    });

                    loopStart.Measure = loopStartM.Value;
                    loopStart.Distance = 0;
                    loopStart.Segment = 0; // Point will be located on the first geometry segment
                }

                // A last stick point lying on the junction takes the junction measure, so the
                // stick and the loop meet at the same M.
                var stickEnd = lollipop1CalibrationPoints[lollipop1CalibrationPoints.Count - 1];
                var stickEndPoint = CreatePoint(stickEnd);
                if (((IRelationalOperator)polyline1.ToPoint).Equals(stickEndPoint))
                {
                    // Stick Overlaps Loop (copy loop start)
                    stickEnd.Measure = loopStartM.Value;
                    stickEnd.Segment = ((ISegmentCollection)polyline1).SegmentCount - 1; // Point will be located on previous geometry segment
                }
            }
            else // Loop First
            {
                double? loopEndM;
                // The loop end measure is interpolated from the loop point nearest its end and the
                // stick point nearest its start. Fallback example: loop start M 0, stick end M
                // 100, lengths 40 and 60 give 0 + 100 * 40 / 100 = 40.
                CalculateLoopEndM(polyline1, polyline2, calibrationPoints, use3D, out loopEndM);
                if (!loopEndM.HasValue)
                {
                    double loopStartM = lollipop1CalibrationPoints[0].Measure;
                    double stickEndM = lollipop2CalibrationPoints[lollipop2CalibrationPoints.Count - 1].Measure;
                    loopEndM = loopStartM + (stickEndM - loopStartM) * lollipop1Len / (lollipop1Len + lollipop2Len);
                }

                // If the first loop point is on the junction, a copy at the loop length carries
                // the computed end measure, and the original moves to distance 0 keeping its own
                // measure.
                var loopEnd = lollipop1CalibrationPoints[0];
                var loopEndPoint = CreatePoint(loopEnd);
                if (((IRelationalOperator)polyline1.ToPoint).Equals(loopEndPoint))
                {
                    // Extend Loop
                    lollipop1CalibrationPoints.Add(new InMemoryCP()
                    {
                        X = loopEnd.X,
                        Y = loopEnd.Y,
                        Z = loopEnd.Z,
                        Distance = lollipop1Len,
                        Measure = loopEndM.Value,
                        Segment = ((ISegmentCollection)polyline1).SegmentCount - 1 // Point will be located on previous geometry segment
                    });

                    loopEnd.Distance = 0;
                    loopEnd.Segment = 0; // Point will be located on the first geometry segment
                }

                // A stick point at the stick's start shares the junction location, so it takes the
                // loop end measure.
                var stickStart = lollipop2CalibrationPoints[0];
                var stickStartPoint = CreatePoint(stickStart);
                if (((IRelationalOperator)polyline2.FromPoint).Equals(stickStartPoint))
                {
                    // Stick Overlaps Loop (copy loop end)
                    stickStart.Measure = loopEndM.Value;
                }

                // The last stick point is bound to the last segment, so interpolation treats it as
                // the end of the line.
                lollipop2CalibrationPoints[lollipop2CalibrationPoints.Count - 1].Segment = 
                    ((ISegmentCollection)polyline2).SegmentCount - 1; // Point will be located on previous geometry segment
            }

            // Both pieces now need a start and an end measure; otherwise they stay uncalibrated.
            if (lollipop1CalibrationPoints.Count < 2 || lollipop2CalibrationPoints.Count < 2)
            {
                return;
            }

            // Segment indexes of interior points are recomputed on the simplified geometry before
            // the 3D distance calibration uses them.
            FixSegmentIndex(cleanedUpLollipop1CalibrationPoints, polyline1);
            FixSegmentIndex(cleanedUpLollipop2CalibrationPoints, polyline2);
            RouteGeometry.CalibratePolylineByDistance3D(polyline1, cleanedUpLollipop1CalibrationPoints, _gTolerance);
            RouteGeometry.CalibratePolylineByDistance3D(polyline2, cleanedUpLollipop2CalibrationPoints, _gTolerance);
        }

        /// <summary>
        /// Builds an M- and Z-aware point in the calibrator's spatial reference for relational
        /// tests and splitting; only X and Y matter to the Equals and Disjoint checks that use it.
        /// </summary>
        private IPoint CreatePoint(InMemoryCP cp)
        {
            var pt = new PointClass
            {
                X = cp.X,
                Y = cp.Y
            };
            ((IMAware)pt).MAware = true;
            pt.M = cp.Measure;
            ((IZAware)pt).ZAware = true;
            pt.Z = cp.Z;
            pt.SpatialReference = _spatialReference;
            return pt;
        }

        /// <summary>
        /// Same construction for a raw CalibrationPointLight, taking its M directly.
        /// </summary>
        private IPoint CreatePoint(CalibrationPointLight cp)
        {
            var pt = new PointClass
            {
                X = cp.X,
                Y = cp.Y
            };
            ((IMAware)pt).MAware = true;
            pt.M = cp.M;
            ((IZAware)pt).ZAware = true;
            pt.Z = cp.Z;
            pt.SpatialReference = _spatialReference;
            return pt;
        }

        /// <summary>
        /// Recomputes Segment for every point except the first and last, because those were set
        /// explicitly to 0 and to the last segment. Lists of two or fewer points are left as they
        /// are. When the split adds a vertex, the reported segment index minus one is stored;
        /// otherwise the index is stored as reported.
        /// </summary>
        private void FixSegmentIndex(List<InMemoryCP> points, IPolyline polyline)
        {
            if (points.IsEmpty() || points.Count <= 2 || polyline == null)
            {
                return;
            }

            for (int i = 1; i < points.Count - 1; i++)
            {
                // A fresh clone per point keeps earlier splits from shifting the segment numbering
                // for later points.
                var lollipopPoly = polyline.Clone();
                var point = CreatePoint(points[i]);
                bool splitHappened;
                int newPartIndex;
                int newSegmentIndex;
                lollipopPoly.SplitAtPoint(point, false, false, out splitHappened, out newPartIndex, out newSegmentIndex);
                if (splitHappened)
                {
                    points[i].Segment = newSegmentIndex - 1;
                }
                else
                {
                    points[i].Segment = newSegmentIndex;
                }
            }
        }

        /// <summary>
        /// Compares every pair once. A pair closer than the XY tolerance (_xyTolerance / 5) with
        /// finite Ms collapses to one point when it lies at routeStart (keeping the lower M) or at
        /// routeEnd (keeping the higher M). Example: Ms 5 and 2 at the start leave one point with M
        /// 2. Pairs elsewhere are kept.
        /// </summary>
        private void ExcludeDupCalibrationPointsForLollipop(List<CalibrationPointLight> calibrationPoints,
            IPoint routeStart, IPoint routeEnd)
        {
            double xyTol = _xyTolerance / 5;
            for (int i = 0; i < calibrationPoints.Count - 1; i++)
            {
                CalibrationPointLight left = calibrationPoints[i];
                for (int j = i + 1; j < calibrationPoints.Count; j++)
                {
                    CalibrationPointLight right = calibrationPoints[j];
                    if (Math.Abs(left.X - right.X) < xyTol && Math.Abs(left.Y - right.Y) < xyTol
                        && !left.M.IsNaNOrInfinity() && !right.M.IsNaNOrInfinity())
                    {
                        if (Math.Abs(left.X - routeStart.X) < xyTol
                            && Math.Abs(left.Y - routeStart.Y) < xyTol)
                        {
                            // From point should be used first, exclude the nearest
                            left.M = Math.Min(left.M, right.M);
                            calibrationPoints.RemoveAt(j);
                            // Stepping j back revisits the slot that the removal just filled.
                            --j;
                        }
                        else if (Math.Abs(left.X - routeEnd.X) < xyTol
                            && Math.Abs(left.Y - routeEnd.Y) < xyTol)
                        {
                            // To point should be used last, exclude the nearest
                            left.M = Math.Max(left.M, right.M);
                            calibrationPoints.RemoveAt(j);
                            --j;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reports whether the point with calibrationPointOid is the one
        /// ExcludeDupCalibrationPointsForLollipop would drop: at the route start the one with the
        /// larger measure, at the route end the smaller. It is false for routes that are not
        /// single-part lollipops. Each Shape must be an IPoint and each LRMMeasure must have a
        /// value, since .Value on an empty nullable throws.
        /// </summary>
        public bool ExcludeDupCalibrationPointForLollipop(List<CalibrationPoint> calibrationPoints, IPolyline routePolyline,
            int calibrationPointOid)
        {
            if (routePolyline.IsNullOrEmpty())
            {
                return false;
            }

            IPolyline stick;
            IPolyline loop;
            bool startsOnStick;
            if (!LollipopUtils.IsSinglePartLollipop(routePolyline, out stick, out loop, out startsOnStick))
            {
                return false;
            }

            var routeStart = routePolyline.FromPoint;
            var routeEnd = routePolyline.ToPoint;
            double xyTol = _xyTolerance / 5;
            for (int i = 0; i < calibrationPoints.Count - 1; i++)
            {
                var left = calibrationPoints[i].Shape as IPoint;
                double leftMeasure = calibrationPoints[i].LRMMeasure.Value;
                for (int j = i + 1; j < calibrationPoints.Count; j++)
                {
                    var right = calibrationPoints[j].Shape as IPoint;
                    double rightMeasure = calibrationPoints[j].LRMMeasure.Value;
                    if (Math.Abs(left.X - right.X) < xyTol && Math.Abs(left.Y - right.Y) < xyTol
                        && !leftMeasure.IsNaNOrInfinity() && !rightMeasure.IsNaNOrInfinity())
                    {
                        if (Math.Abs(left.X - routeStart.X) < xyTol
                            && Math.Abs(left.Y - routeStart.Y) < xyTol)
                        {
                            // Example: at the route start, oid 7 has M 4 and oid 8 has M 9; asking
                            // about oid 8 returns true because the lower measure is kept.
                            if ((leftMeasure > rightMeasure) && (calibrationPoints[i].ObjectId == calibrationPointOid)
                                || (leftMeasure < rightMeasure) && (calibrationPoints[j].ObjectId == calibrationPointOid))
                            {
                                // From point should be used first
                                return true;
                            }
                        }
                        else if (Math.Abs(left.X - routeEnd.X) < xyTol
                            && Math.Abs(left.Y - routeEnd.Y) < xyTol)
                        {
                            if ((leftMeasure < rightMeasure) && (calibrationPoints[i].ObjectId == calibrationPointOid)
                                || (leftMeasure > rightMeasure) && (calibrationPoints[j].ObjectId == calibrationPointOid))
                            {
                                // To point should be used last
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// At the loop start it keeps only the points whose M equals the lowest or the highest M
        /// found there and removes the rest. Example: Ms 0, 5 and 100 at the start leave 0 and 100.
        /// Points away from the start are untouched.
        /// </summary>
        public void ExcludeDupCalibrationPointsForSelfclosingLoop(List<CalibrationPointLight> calibrationPoints, IPoint routeStart)
        {
            double xyTol = _xyTolerance / 5;
            // Sentinels: if no point is at the start, nothing matches the removal test below.
            double m1 = double.MaxValue;
            double m2 = double.MinValue;
            foreach (var calibrationPointLight in calibrationPoints)
            {
                if (Math.Abs(calibrationPointLight.X - routeStart.X) < xyTol
                            && Math.Abs(calibrationPointLight.Y - routeStart.Y) < xyTol)
                {
                    // Measures on the loop start should be used first, exclude the nearest to the first measure
                    m1 = Math.Min(calibrationPointLight.M, m1);
                    m2 = Math.Max(calibrationPointLight.M, m2);
                }
            }

            for (int i = 0; i < calibrationPoints.Count; i++)
            {
                var calibrationPoint = calibrationPoints[i];
                if (Math.Abs(calibrationPoint.X - routeStart.X) < xyTol
                            && Math.Abs(calibrationPoint.Y - routeStart.Y) < xyTol
                            && calibrationPoint.M != m1 && calibrationPoint.M != m2)
                {
                    // Measures on the loop start should be used first, exclude the nearest to the first measure
                    calibrationPoints.RemoveAt(i);
                    // Stepping i back keeps the index on the element that moved into the removed
                    // slot.
                    --i;
                }
            }
        }

        /// <summary>
        /// True when the given object id's point lies at a self-closing loop's start and its finite
        /// measure is strictly between the lowest and highest measures there, that is, the point
        /// the list version would remove. Points with NaN or infinite measures are ignored.
        /// </summary>
        public bool ExcludeDupCalibrationPointsForSelfclosingLoop(List<CalibrationPoint> calibrationPoints, IPolyline routePolyline,
            int calibrationPointOid)
        {
            if (routePolyline.IsNullOrEmpty() || !LollipopUtils.IsSelfclosingLoop(routePolyline))
            {
                return false;
            }

            var routeStart = routePolyline.FromPoint;
            double xyTol = _xyTolerance / 5;
            double m1 = double.MaxValue;
            double m2 = double.MinValue;
            for (int i = 0; i < calibrationPoints.Count; i++)
            {
                var point = calibrationPoints[i].Shape as IPoint;
                double pointMeasure = calibrationPoints[i].LRMMeasure.Value;
                if (!pointMeasure.IsNaNOrInfinity() && Math.Abs(point.X - routeStart.X) < xyTol && Math.Abs(point.Y - routeStart.Y) < xyTol)
                {
                    // Measures on the loop start should be used first
                    m1 = Math.Min(pointMeasure, m1);
                    m2 = Math.Max(pointMeasure, m2);
                }
            }

            for (int i = 0; i < calibrationPoints.Count; i++)
            {
                var point = calibrationPoints[i].Shape as IPoint;
                double pointMeasure = calibrationPoints[i].LRMMeasure.Value;
                if (!pointMeasure.IsNaNOrInfinity() && Math.Abs(point.X - routeStart.X) < xyTol && Math.Abs(point.Y - routeStart.Y) < xyTol
                    && pointMeasure > m1 && pointMeasure < m2 && calibrationPoints[i].ObjectId == calibrationPointOid)
                {
                    // All Measures on the loop start should be used first
                    return true; // Measures on the loop start should be used first
                }
            }

            return false;
        }

        private void CalculateLoopStartM(IPolyline stickPolyline, IPolyline loopPolyline,
            List<CalibrationPointLight> calibrationPoints, bool use3D, out double? loopStartM)
        {
            // Stays null when either side has no usable point or any call throws; the caller then
            // falls back to length-weighted interpolation.
            loopStartM = null;
            try
            {
                // Stick
                var lollipopPoly = stickPolyline.Clone();
                // we need measure of the closest CP at the end of stick, reverse orientation for easy calc
                lollipopPoly.ReverseOrientation();
                CalibrationPointLight stickCp;
                double stickDist;
                // On the reversed stick, distances count from the junction, so the closest point
                // is the stick point nearest the loop.
                GetClosestCpForStick(lollipopPoly, calibrationPoints, use3D, out stickCp, out stickDist);
                if (stickCp == null)
                {
                    return;
                }

                // Loop
                lollipopPoly = loopPolyline.Clone();
                CalibrationPointLight loopCp;
                double loopDist;
                GetClosestCpForLoop(lollipopPoly, calibrationPoints, use3D, out loopCp, out loopDist);
                if (loopCp == null)
                {
                    return;
                }

                // Linear interpolation across the junction. Example: a stick point with M 10 at 20
                // units and a loop point with M 14 at 60 units give 10 + 4 * 20 / 80 = 11.
                loopStartM = stickCp.M + (loopCp.M - stickCp.M) * stickDist / (stickDist + loopDist);
            }
            catch (Exception)
            {
            }
        }

        private void CalculateLoopEndM(IPolyline loopPolyline, IPolyline stickPolyline,
            List<CalibrationPointLight> calibrationPoints, bool use3D, out double? loopEndM)
        {
            // Null on a missing point or any exception, which makes the caller fall back to the
            // length ratio.
            loopEndM = null;
            try
            {
                // Loop
                var lollipopPoly = loopPolyline.Clone();
                // we need measure of the closest CP at the end of loop, reverse orientation for easy calc
                lollipopPoly.ReverseOrientation();
                CalibrationPointLight loopCp;
                double loopDist;
                // On the reversed loop, distances count back from the junction where the stick
                // begins.
                GetClosestCpForLoop(lollipopPoly, calibrationPoints, use3D, out loopCp, out loopDist);
                if (loopCp == null)
                {
                    return;
                }

                // Stick
                CalibrationPointLight stickCp;
                double stickDist;
                GetClosestCpForStick(stickPolyline, calibrationPoints, use3D, out stickCp, out stickDist);
                if (stickCp == null)
                {
                    return;
                }

                // Example: a loop point with M 50 at 10 units before the end and a stick point
                // with M 54 at 30 units give 50 + 4 * 10 / 40 = 51.
                loopEndM = loopCp.M + (stickCp.M - loopCp.M) * loopDist / (stickDist + loopDist);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Chooses, among points touching the polyline, the one nearest its FromPoint by distance
        /// along the curve, skipping a point exactly at FromPoint. On a tie the earlier list entry
        /// wins. With no candidate, closestCp is null and distance is double.MaxValue.
        /// </summary>
        private void GetClosestCpForStick(IPolyline polyline, List<CalibrationPointLight> calibrationPoints, bool use3D,
            out CalibrationPointLight closestCp, out double distance)
        {
            closestCp = null;
            distance = double.MaxValue;
            foreach (var cp in calibrationPoints)
            {
                var cpPoint = CreatePoint(cp);
                // A point located at the stick start point will be stitched to the loop, its Measure is ignored
                if (!((IRelationalOperator) polyline.FromPoint).Equals(cpPoint)
                    && !((IRelationalOperator)polyline).Disjoint(cpPoint))
                {
                    IPoint cutPoint;
                    double dist;
                    double distanceM = 0;
                    // The 2D query projects the point; in 3D the projected point is queried again
                    // so dist becomes a 3D distance along the curve.
                    polyline.QueryPointAndDistance(cpPoint, false, out cutPoint, out dist);
                    if (use3D)
                    {
                        cpPoint = cutPoint.Clone();
                        ((ICurve3D)polyline).QueryPointAndDistance3D(esriSegmentExtension.esriNoExtension, cpPoint, false, cutPoint, ref dist, ref distanceM);
                    }

                    if (dist < distance)
                    {
                        distance = dist;
                        closestCp = cp;
                    }
                }
            }
        }

        /// <summary>
        /// Measures distance from the loop start while treating a point on the closing vertex as
        /// lying at the full loop length. The loop is split into its last segment (clipPoly) and
        /// everything before it (restPolyLine), so the start/end point is only recognized at the
        /// rest's FromPoint.
        /// </summary>
        private void GetClosestCpForLoop(IPolyline polyline, List<CalibrationPointLight> calibrationPoints, bool use3D,
            out CalibrationPointLight closestCp, out double distance)
        {
            closestCp = null;
            distance = double.MaxValue;

            IPolyline clipPoly = polyline.Clone();
            var segmentCollection = clipPoly as ISegmentCollection;
            // Removes all segments but the last.
            segmentCollection.RemoveSegments(0, segmentCollection.SegmentCount - 1, false);
            segmentCollection.SegmentsChanged();
            // The last segment's length is added to the rest length for points on the closing
            // vertex.
            double clipPolyLength = use3D
                ? (segmentCollection.Segment[0] as ICurve3D).Length3D
                : segmentCollection.Segment[0].Length;

            var restPolyLine = polyline.Clone();
            segmentCollection = restPolyLine as ISegmentCollection;
            // Removes only the last segment, leaving the rest of the loop.
            segmentCollection.RemoveSegments(segmentCollection.SegmentCount - 1, 1, false);
            segmentCollection.SegmentsChanged();
            double restPolyLineLength = use3D
                ? (restPolyLine as ICurve3D).Length3D
                : restPolyLine.Length;

            foreach (var cp in calibrationPoints)
            {
                var cpPoint = CreatePoint(cp);
                // A point on the shared start/end scores rest length plus last segment length,
                // e.g. 100 for a loop of length 100, so it is chosen only when nothing nearer
                // exists.
                if (((IRelationalOperator)restPolyLine.FromPoint).Equals(cpPoint))
                {
                    // The point is location at the loop end; Measure on the top is restPolyLineLength + clipPolyLength
                    if (restPolyLineLength + clipPolyLength < distance)
                    {
                        distance = restPolyLineLength + clipPolyLength;
                        closestCp = cp;
                    }

                    continue;
                }

                // A point on the vertex where the rest meets the last segment is measured on the
                // rest, because the clipped segment is tested only in the else branch.
                if (!((IRelationalOperator)restPolyLine).Disjoint(cpPoint))
                {
                    IPoint cutPoint;
                    double dist;
                    double distanceM = 0;
                    restPolyLine.QueryPointAndDistance(cpPoint, false, out cutPoint, out dist);
                    if (use3D)
                    {
                        cpPoint = cutPoint.Clone();
                        ((ICurve3D)restPolyLine).QueryPointAndDistance3D(esriSegmentExtension.esriNoExtension, cpPoint, false, cutPoint, ref dist, ref distanceM);
                    }

                    if (dist < distance)
                    {
                        distance = dist;
                        closestCp = cp;
                    }
                }
                else if (!((IRelationalOperator)clipPoly).Disjoint(cpPoint))
                {
                    IPoint cutPoint;
                    double dist;
                    double distanceM = 0;
                    clipPoly.QueryPointAndDistance(cpPoint, false, out cutPoint, out dist);
                    if (use3D)
                    {
                        cpPoint = cutPoint.Clone();
                        ((ICurve3D)clipPoly).QueryPointAndDistance3D(esriSegmentExtension.esriNoExtension, cpPoint, false, cutPoint, ref dist, ref distanceM);
                    }

                    // Distances on the last segment are offset by the rest length to stay measured
                    // from the loop start.
                    if (dist + restPolyLineLength < distance)
                    {
                        distance = dist + restPolyLineLength;
                        closestCp = cp;
                    }
                }
            }
        }

        /// <summary>
        /// Calibrates one path in place and returns it. With fewer than two matched points it
        /// returns the route with Ms cleared. Self-closing loops skip Simplify and get duplicate
        /// start measures pruned from the caller's list first.
        /// </summary>
        private IGeometry calibrateGeometry(IGeometry routeGeometry, List<CalibrationPointLight> calibrationPoints, bool isSelfclosingLoop)
        {
            // According to information here (https://s3-eu-west-1.amazonaws.com/pfigshare-u-files/3706579/ArcGIS_Measurements_Explained.pdf)
            // IMSegmentation3::CalibrateByDistance works stably on simple geometries only 
            var topoOper = routeGeometry as ITopologicalOperator2;
            if (isSelfclosingLoop)
            {
                // Do not call Simplify - we will destroy the geometry, mark it as simple
                topoOper.IsKnownSimple = true;
                // Only the lowest and highest measures at the loop start remain, so the start can
                // take one value and the end the other.
                ExcludeDupCalibrationPointsForSelfclosingLoop(calibrationPoints, (routeGeometry as IPolyline).FromPoint);
            }

            if (!topoOper.IsKnownSimple)
            {
                topoOper.Simplify();
            }

            bool use3D = ((IPolyline)routeGeometry).Supports3D();
            double polylineLength;
            // The default flags enable closed-loop handling, which can set _auxiliaryVertex for
            // removal below.
            var calibrationPointsList = FilterAndSortCalibrationPointsByDistanceAlongCurve((IPolyline)routeGeometry, calibrationPoints, use3D, out polylineLength);
            if (calibrationPointsList.Count < 2)
            {
                return routeGeometry;
            }

            // Points that overlap in distance are dropped or moved apart before calibrating, and
            // start/end anchors may be added.
            var cleanedUpEquationPoints = cleanupEquationPoints(calibrationPointsList, (IPolyline)routeGeometry, polylineLength, use3D);
            if (!use3D)
            {
                // The flags interpolate between points and extrapolate before the first and after
                // the last, so the whole line receives Ms; true ignores gaps between parts.
                var enumVertexes = getEnumVertex(cleanedUpEquationPoints);
                ((IMSegmentation3)routeGeometry).CalibrateByDistance(enumVertexes,
                    (int)(esriGeometryUpdateMEnum.esriGeometryInterpolate | esriGeometryUpdateMEnum.esriGeometryExtrapolateBefore | esriGeometryUpdateMEnum.esriGeometryExtrapolateAfter),
                    true, _searchTolerance);
            }
            else
            {
                // The 3D path works from the cleaned list's distances and segment indexes instead
                // of an enum of vertices.
                RouteGeometry.CalibratePolylineByDistance3D((IPolyline)routeGeometry, cleanedUpEquationPoints, _gTolerance);
            }

            // Remove additional vertex that have been added in the loop start point
            // while thus vertex has been added it Ms have been interpolated incorrectly
            // this leads to and error "vertex and input distance have the wrong sign" see IMSegmentation3::CalibrateByDistance
            // this bug could not be fixed by overriding DistanceAlogCurve func because target operarion belongs to the C++ core
            if (isSelfclosingLoop && _auxiliaryVertex != null)
            {
                // The second-to-last vertex is compared with the point saved by handleClosedLoops
                // and removed when they match; the field is then cleared so a later call does not
                // reuse it.
                var pc = routeGeometry as IPointCollection;
                if (((IRelationalOperator) pc.Point[pc.PointCount - 2]).Equals(_auxiliaryVertex))
                {
                    pc.RemovePoints(pc.PointCount - 2, 1);
                }

                _auxiliaryVertex = null;
            }

            return routeGeometry;
        }

        //Check for CPs at the same location with different measures
        //Example: Road that has an addition to the middle and dead-end CPs
        private void insertNaNsForOverlappingPoints(ref IGeometry routePolyline, List<InMemoryCP> calibrationPoints)
        {
            var CPPairs = new List<CalibrationPointPair>();
            for (int i = 0; i < calibrationPoints.Count - 1; i++)
            {
                if (Math.Round(Math.Abs(calibrationPoints[i].Distance - calibrationPoints[i + 1].Distance), _numberOfSignificantDigits) <= _roundedXYTolerance * 2)
                {
                    CPPairs.Add(new CalibrationPointPair
                    {
                        FirstCalibrationPoint = calibrationPoints[i],
                        NextCalibrationPoint = calibrationPoints[i + 1]
                    });
                }
            }

            //No Overlapping points found, move on
            if (CPPairs.Count == 0) return;

            foreach (var cpPair in CPPairs)
            {
                //Points are at the same location, insert a NaN vertex at the middle-point in the list
                if (cpPair.FirstCalibrationPoint.Distance != cpPair.NextCalibrationPoint.Distance)
                {
                    var midDistance = (cpPair.FirstCalibrationPoint.Distance + cpPair.NextCalibrationPoint.Distance) / 2;
                    var routeGeomM = routePolyline as IMSegmentation3;
                    if (routeGeomM != null)
                    {
                        bool wasInserted;
                        int partIndex;
                        int segmentIndex;
                        routeGeomM.InsertMAtDistance(double.NaN, midDistance, false, false, out wasInserted, out partIndex, out segmentIndex);
                    }
                }
            }
        }

        #region Small Cleanups that were affecting the M-Interpolation Locations
        /// <summary>
        /// Walks the sorted points and handles each one that lies within 1.1 * _roundedXYTolerance
        /// / 5 in distance of its predecessor. Equal measures drop the point; different measures
        /// push it _xyTolerance further along the line. Moved points are the same objects as in the
        /// input list. If any point moved, start and end anchors are extrapolated unless a point
        /// already sits at each end.
        /// </summary>
        private List<InMemoryCP> cleanupEquationPoints(List<InMemoryCP> calibrationPoints, IPolyline routeGeometry, double polylineLength, bool use3D)
        {
            bool wasAddedPoint = false;
            List<InMemoryCP> cleanedCalibrationPoints = new List<InMemoryCP>();
            InMemoryCP prevPnt = new InMemoryCP();
            for (int i = 0; i < calibrationPoints.Count; i++)
            {
                bool insertPoint = true;
                bool isPointMoved = false;
                InMemoryCP curPnt = calibrationPoints[i];
                if (i > 0)
                {
                    double curM = curPnt.Measure;
                    double prevM = prevPnt.Measure;
                    // Example: _xyTolerance 0.005 gives a threshold of 0.0011. Points at 10.0000
                    // (M 3) and 10.0008 (M 7) overlap, so the second moves to 10.0058.
                    if (Math.Round(Math.Abs(curPnt.Distance - prevPnt.Distance), _numberOfSignificantDigits) <= 1.1 * _roundedXYTolerance / 5)
                    {
                        // Two measures at one spot with the same value add nothing, so the later
                        // point is skipped.
                        if (curM == prevM)
                        {
                            insertPoint = false;
                        }
                        else
                        {
                            curPnt.Distance += _xyTolerance;
                            // The shifted distance is capped at the line length.
                            if (curPnt.Distance > polylineLength)
                            {
                                curPnt.Distance = polylineLength;
                            }

                            // A last point pushed onto the line end is dropped rather than sharing
                            // the end with the previous point.
                            if ((i == calibrationPoints.Count - 1) && (curPnt.Distance == polylineLength))
                            {
                                insertPoint = false;
                            }
                            else if ((i != 1) && (cleanedCalibrationPoints.Count != 1))
                            {
                                isPointMoved = true;
                            }
                            else
                            {
                                // When the overlap involves the second input point, or only one
                                // point has been kept, the kept points are discarded. The current
                                // point is then kept at its shifted distance with its original X
                                // and Y.
                                cleanedCalibrationPoints.Clear();
                            }

                            if (insertPoint && isPointMoved)
                            {
                                wasAddedPoint = true;
                                int pSegment = curPnt.Segment;
                                int pPart = curPnt.Part;
                                double outM = 0;
                                bool bRightSide = false;
                                if (!use3D)
                                {
                                    // In 2D, the new X and Y come from the shifted distance, while
                                    // the part and segment keep their original values.
                                    routeGeometry.QueryPoint(esriSegmentExtension.esriNoExtension, curPnt.Distance, false, _outPoint);
                                }
                                else
                                {

                                    // In 3D, the point is projected onto the route, stepped
                                    // _xyTolerance further, and hit-tested within three times the
                                    // search tolerance to find the part and segment of the new
                                    // spot.
                                    _outPoint.PutCoords(curPnt.X, curPnt.Y);
                                    routeGeometry.QueryPointAndDistance(_outPoint, false, out _outPoint, out outM);
                                    routeGeometry.QueryPoint(esriSegmentExtension.esriNoExtension, outM + _xyTolerance,
                                                        false, _outPoint);
                                    (routeGeometry as IHitTest).HitTest(_outPoint, _searchTolerance * 3,
                                        esriGeometryHitPartType.esriGeometryPartBoundary, null, ref outM, ref pPart, ref pSegment, ref bRightSide);
                                }

                                // If no location could be found, the point is dropped instead of
                                // kept with stale coordinates.
                                if (_outPoint.IsEmpty)
                                {
                                    insertPoint = false;
                                }
                                else
                                {
                                    curPnt.X = _outPoint.X;
                                    curPnt.Y = _outPoint.Y;
                                    curPnt.Segment = pSegment;
                                }
                            }
                        }
                    }
                }

                if (insertPoint == true)
                {
                    cleanedCalibrationPoints.Add(curPnt);
                }

                // The predecessor advances even when the point was not inserted, so each point is
                // compared with the one just before it in input order.
                prevPnt = curPnt;
            }

            if (wasAddedPoint)
            {
                //CHECK TO MAKE SURE STARTING DISTANCE CALCULATES INTO A VALID MEASURE
                //  THEN INSERT IT INTO THE LIST
                InMemoryCP newStartPnt;
                InMemoryCP newEndPnt;
                InMemoryCP duplicatePoint;
                // A start anchor is added only when no kept point is within search tolerance of
                // the route start, and only when extrapolateMeasure gives a real number.
                if (!GenericUtils.DuplicateExists(routeGeometry.FromPoint, cleanedCalibrationPoints, _searchTolerance, out duplicatePoint))
                {
                    newStartPnt = new InMemoryCP
                    {
                        X = routeGeometry.FromPoint.X,
                        Y = routeGeometry.FromPoint.Y,
                        Z = routeGeometry.FromPoint.Z,
                        Distance = 0,
                        Measure = extrapolateMeasure(routeGeometry, cleanedCalibrationPoints, true, polylineLength),
                    };
                        
                    if (!double.IsNaN(newStartPnt.Measure))
                    {
                        cleanedCalibrationPoints.Insert(0, newStartPnt);
                    }
                }

                //CHECK TO MAKE SURE ENDING DISTANCE CALCULATES INTO A VALID MEASURE
                //  THEN INSERT IT INTO THE LIST
                if (!GenericUtils.DuplicateExists(routeGeometry.ToPoint, cleanedCalibrationPoints, _searchTolerance, out duplicatePoint))
                {
                    newEndPnt = new InMemoryCP
                    {
                        X = routeGeometry.ToPoint.X,
                        Y = routeGeometry.ToPoint.Y,
                        Z = routeGeometry.ToPoint.Z,
                        Distance = polylineLength,
                        Measure = extrapolateMeasure(routeGeometry, cleanedCalibrationPoints, false, polylineLength),
                    };
                    if (!double.IsNaN(newEndPnt.Measure))
                    {
                        cleanedCalibrationPoints.Add(newEndPnt);
                    }
                }
            }

            return cleanedCalibrationPoints;
        }

        //Get the Enum Vertex of the Calibration Points after the points have been Cleaned
        //Do not send duplicate measures or duplicate XY values for any calibration points
        private IEnumVertex getEnumVertex(List<InMemoryCP> calibrationPoints)
        {
            // A multipoint of M- and Z-aware points in list order; CalibrateByDistance reads its
            // vertices as the measured locations.
            IPointCollection pointCol = new MultipointClass();
            for (int i = 0; i < calibrationPoints.Count; i++)
            {
                InMemoryCP memCP = calibrationPoints[i];
                IPoint outPnt = new PointClass
                {
                    X = memCP.X,
                    Y = memCP.Y
                };
                ((IMAware)outPnt).MAware = true;
                outPnt.M = memCP.Measure;
                ((IZAware)outPnt).ZAware = true;
                outPnt.Z = memCP.Z;
                outPnt.SpatialReference = _spatialReference;
                object missing1 = Type.Missing;
                object missing2 = Type.Missing;
                pointCol.AddPoint(outPnt, ref missing1, ref missing2);
            }

            return pointCol.EnumVertices;
        }
        #endregion


        #region Cleanup/Sort CalibrationPoints and Handle ClosedLoops

        private const int ExpandRatio = 5;

        /// <summary>
        /// Decimal places used when rounding distances for comparison.
        /// </summary>
        private readonly int _numberOfSignificantDigits;
        /// <summary>
        /// Location of the vertex the closed-loop handling introduces near a loop end;
        /// calibrateGeometry removes it from the route after calibration.
        /// </summary>
        private IPoint _auxiliaryVertex;
        private readonly ISpatialReference _spatialReference;
        /// <summary>
        /// XY tolerance rounded to the same precision as the compared distances.
        /// </summary>
        private readonly double _roundedXYTolerance;

        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Projects each point within search tolerance onto the route to get its distance along it,
        /// in 3D when requested. polylineLength is then set to the route length. Two or more points
        /// are sorted and cleaned of tie-order problems, and closed lines also get their start/end
        /// handled. A null projection becomes an empty list.
        /// </summary>
        public List<InMemoryCP> FilterAndSortCalibrationPointsByDistanceAlongCurve(IPolyline routePolyline,
            List<CalibrationPointLight> calibrationPoints, bool use3D, out double polylineLength, bool bHandleClosedLoops = true, bool shiftForClosedLoop = true)
        {
            polylineLength = 0;
            List<InMemoryCP> points = null;
            if (!use3D)
            {
                points = RouteGeometry.CustomQueryPointAndDistance(routePolyline, calibrationPoints, _searchTolerance, ref polylineLength);
                polylineLength = routePolyline.Length;
            }
            else
            {
                points = RouteGeometry.CustomQueryPointAndDistance3D(routePolyline, calibrationPoints, _searchTolerance, ref polylineLength);
                ICurve3D route3D = routePolyline as ICurve3D;
                if (route3D != null)
                {
                    polylineLength = route3D.Length3D;
                }
                else
                {
                    polylineLength = routePolyline.Length;
                }
            }

            if ((points != null) && (points.Count > 1))
            {
                //Sort Input List
                points.Sort((firstPair, nextPair) =>
                {
                    // Rounding makes nearly equal distances tie so the measure decides. Example
                    // with 5 digits: 12.345671 and 12.345674 both round to 12.34567, and the lower
                    // M comes first.
                    int result = (Math.Round(firstPair.Distance, _numberOfSignificantDigits)
                        .CompareTo(Math.Round(nextPair.Distance, _numberOfSignificantDigits)));
                    if (result == 0)
                    {
                        return firstPair.Measure.CompareTo(nextPair.Measure);
                    }

                    return result;
                });

                // Pairs at the same distance are reordered to follow the measure trend around
                // them.
                points = sortCalibrationPointsWithOverlaps(points);
                if ((routePolyline.IsClosed) && (points.Count > 1) && bHandleClosedLoops)
                {
                    //Check to see if it's in an Ascending order
                    bool bIsAscending = GetCalibrationPointSequence(points);

                    // We should change distance for all CPs that locate on first firstPair.FirstCalibrationPoint.Distance == 0
                    var startPoint = routePolyline.FromPoint;
                    // On a closed line the start equals the end, so a point there can be projected
                    // at the full length; any point equal to the start is moved to distance 0.
                    // Example: loop length 500 and a start point projected at 500 becomes 0.
                    var tmpPoint = startPoint.Clone();
                    foreach (var cp in points)
                    {
                        if (cp.Distance > 0)
                        {
                            tmpPoint.PutCoords(cp.X, cp.Y);
                            tmpPoint.Z = cp.Z;
                            if (((IRelationalOperator) startPoint).Equals(tmpPoint))
                            {
                                cp.Distance = 0;
                            }
                        }
                    }

                    if (bIsAscending)
                    {
                        // Re-sorting by distance with measure in the sequence direction puts the
                        // relocated start points first.
                        points = points.OrderBy(cp => cp.Distance).ThenBy(cp => cp.Measure).ToList();
                    }
                    else
                    {
                        points = points.OrderBy(cp => cp.Distance).ThenByDescending(cp => cp.Measure).ToList();
                    }

                    // The list reference may be replaced and points added, moved or repositioned.
                    handleClosedLoops(routePolyline, ref points, polylineLength, bIsAscending, use3D, shiftForClosedLoop);
                }
            }

            return points ?? new List<InMemoryCP>();
        }

        private static int numberDecimalPlaces(double value)
        {
            // Counts characters after the first '.'; example: "0.002" gives 3. A string with no
            // '.' gives its whole length.
            string svalue = Convert.ToString(value);
            int ivalue = svalue.IndexOf(".") + 1;
            return svalue.Length - ivalue;
        }

        /// <summary>
        /// On a closed line, distance 0 and the full length are the same place, so a point there
        /// defines only one end. Adds synthetic points, or moves one point of a coincident pair, so
        /// that both distance 0 and the full length carry measures. Lists with fewer than two
        /// points are left unchanged.
        /// </summary>
        private void handleClosedLoops(IPolyline routePolyline, ref List<InMemoryCP> calibrationPoints, double polylineLength, bool isCPSequenceAscending, bool use3D, bool shiftForClosedLoop)
        {
            if (!routePolyline.IsClosed || calibrationPoints.Count < 2)
                return;

            //Find all of the dual Point Sets that are at the beginning of the list
            List<CalibrationPointPair> idenenticalDistancePairs = new List<CalibrationPointPair>();
            // Only the first adjacent pair within tolerance is recorded; the break stops the
            // search.
            for (int i = 0; i < calibrationPoints.Count - 1; i++)
            {
                if (Math.Round(Math.Abs(calibrationPoints[i].Distance - calibrationPoints[i + 1].Distance), _numberOfSignificantDigits) <= _roundedXYTolerance)
                {
                    idenenticalDistancePairs.Add(new CalibrationPointPair
                    {
                        FirstCalibrationPoint = calibrationPoints[i],
                        NextCalibrationPoint = calibrationPoints[i + 1]
                    });
                    break;
                }
            }

            //We only want the first point (zero point), all other points are okay.
            //So to determine if we add another observation as the "start" of the
            //   clsoed circuit we need to determine if a point in the collection is zero.
            bool firstCalibrationPointAtZeroDistance = Math.Round(calibrationPoints[0].Distance, _numberOfSignificantDigits) <= _roundedXYTolerance;
            // These flags test whether the first point sits at distance 0 and the last at the full
            // length, within the rounded XY tolerance.
            bool lastCalibrationPointMatchesPolylineLength = Math.Round(Math.Abs(calibrationPoints[calibrationPoints.Count - 1].Distance - polylineLength), _numberOfSignificantDigits) <= _roundedXYTolerance;
            bool thereIsACalibrationPointAtZeroDistance = false;
            bool thereIsACalibrationPointAtPolylineLength = false;
            CalibrationPointPair zeroDistancePair = null;
            // With at most one pair, zeroDistancePair is set only if that pair sits at distance 0
            // or at the full length.
            foreach (var identicalDistancePair in idenenticalDistancePairs)
            {
                if (!thereIsACalibrationPointAtZeroDistance)
                {
                    thereIsACalibrationPointAtZeroDistance = Math.Round(identicalDistancePair.FirstCalibrationPoint.Distance, _numberOfSignificantDigits) <= _roundedXYTolerance;
                }

                if (!thereIsACalibrationPointAtPolylineLength)
                {
                    thereIsACalibrationPointAtPolylineLength = Math.Round(Math.Abs(identicalDistancePair.FirstCalibrationPoint.Distance - polylineLength), _numberOfSignificantDigits) <= _roundedXYTolerance;
                }

                if (thereIsACalibrationPointAtZeroDistance || thereIsACalibrationPointAtPolylineLength)
                {
                    zeroDistancePair = identicalDistancePair;
                }
            }

            //Need to duplicate the first point of the route polyline to use as the "last" calibration point
            //   but only if we have to!!!
            //    i.e. both "end points" of the clesed loop are not in the collection.
            if ((!firstCalibrationPointAtZeroDistance) &&
                (!lastCalibrationPointMatchesPolylineLength) &&
                (!thereIsACalibrationPointAtZeroDistance) &&
                (!thereIsACalibrationPointAtPolylineLength))
            {
                // Neither end has a point, so both are created. The start is extrapolated at
                // distance 0. The end takes Distance = length at coordinates 2 * _xyTolerance
                // before the end, with the start M offset by 1.1 * _mTolerance. Example, ascending
                // with start M 100 and _mTolerance 0.001: end M is 99.9989.
                var newStartPnt = new InMemoryCP
                {
                    Distance = 0,
                    X = routePolyline.FromPoint.X,
                    Y = routePolyline.FromPoint.Y,
                    Measure = extrapolateMeasure(routePolyline, calibrationPoints, true, polylineLength),
                    Segment = 0
                };
                calibrationPoints.Insert(0, newStartPnt);

                routePolyline.QueryPoint(esriSegmentExtension.esriNoExtension, polylineLength - 2*_xyTolerance,
                    false, _outPoint);
                var newEndPnt = new InMemoryCP
                {
                    Distance = polylineLength,
                    X = _outPoint.X,
                    Y = _outPoint.Y,
                    Measure = isCPSequenceAscending ? newStartPnt.Measure - 1.1 * _mTolerance : newStartPnt.Measure + 1.1 * _mTolerance,
                    Segment = ((ISegmentCollection) routePolyline).SegmentCount - 1 // Point will be located on previous geometry segment
                };
                
                calibrationPoints.Add(newEndPnt);
            }

            //We need to add another observation as the "start" of teh circuit
            else if ((firstCalibrationPointAtZeroDistance) &&
                     (!lastCalibrationPointMatchesPolylineLength) &&
                     (!thereIsACalibrationPointAtZeroDistance) &&
                     (!thereIsACalibrationPointAtPolylineLength))
            {
                // Only the start has a point, so an end point is added just before the end, with
                // the first point's measure offset by 1.1 * _mTolerance.
                routePolyline.QueryPoint(esriSegmentExtension.esriNoExtension, polylineLength - 2*_xyTolerance, false, _outPoint);
                var newEndPnt = new InMemoryCP
                {
                    Distance = polylineLength,
                    X = _outPoint.X,
                    Y = _outPoint.Y,
                    Measure = isCPSequenceAscending ? calibrationPoints[0].Measure - 1.1 * _mTolerance : calibrationPoints[0].Measure + 1.1 * _mTolerance,
                    Segment = ((ISegmentCollection)routePolyline).SegmentCount - 1 // Point will be located on previous geometry segment
                };
                calibrationPoints.Add(newEndPnt);
            }
            //We need to add another observation as the "end" of the circuit
            else if ((!firstCalibrationPointAtZeroDistance) &&
                     (lastCalibrationPointMatchesPolylineLength) &&
                     (!thereIsACalibrationPointAtZeroDistance) &&
                     (!thereIsACalibrationPointAtPolylineLength))
            {
                // Only the end has a point, so a point at distance 0 placed 2 * _xyTolerance after
                // the start takes the last measure offset by 1.1 * _mTolerance.
                routePolyline.QueryPoint(esriSegmentExtension.esriNoExtension, 2*_xyTolerance, false, _outPoint);
                var tempVar = new InMemoryCP
                {
                    Distance = 0,
                    X = _outPoint.X,
                    Y = _outPoint.Y,
                    Measure = isCPSequenceAscending ? calibrationPoints[calibrationPoints.Count - 1].Measure + 1.1 * _mTolerance : calibrationPoints[calibrationPoints.Count - 1].Measure - 1.1 * _mTolerance,
                    Segment = 0
                };
                var cpToCirculateTo = tempVar;
                calibrationPoints.Insert(0, cpToCirculateTo);
            }

            //We need to add another observation at the "end" of the circuit
            if (thereIsACalibrationPointAtZeroDistance)
            {
                //We need to relocate the calibration point at the "end" of the closed circuit
                int indexOfSecondCalibrationPoint;
                // A pair sits at distance 0; one of its points moves to the end. Ascending
                // sequences move the higher measure and descending ones the lower. Example: Ms 0
                // and 40 at distance 0, ascending, so the 40 moves to the full length.
                if (zeroDistancePair.FirstCalibrationPoint.Measure > zeroDistancePair.NextCalibrationPoint.Measure)
                {
                    //Using the "original" points from the polyline
                    indexOfSecondCalibrationPoint = isCPSequenceAscending ?
                        calibrationPoints.IndexOf(zeroDistancePair.FirstCalibrationPoint) :
                        calibrationPoints.IndexOf(zeroDistancePair.NextCalibrationPoint);
                }
                else
                {
                    //Using the "original" points from the polyline
                    indexOfSecondCalibrationPoint = isCPSequenceAscending ?
                        calibrationPoints.IndexOf(zeroDistancePair.NextCalibrationPoint) :
                        calibrationPoints.IndexOf(zeroDistancePair.FirstCalibrationPoint);
                }

                InMemoryCP secondCalibrationPoint = calibrationPoints[indexOfSecondCalibrationPoint];
                calibrationPoints.RemoveAt(indexOfSecondCalibrationPoint);
                secondCalibrationPoint.Distance = polylineLength;
                if (!use3D)
                {
                    // The moved point's location is taken 2 * _searchTolerance before the end,
                    // giving a vertex distinct from the closing point.
                    routePolyline.QueryPoint(esriSegmentExtension.esriNoExtension, polylineLength - 2*_searchTolerance, false,
                        _outPoint);
                }
                else
                {
                    (routePolyline as ICurve3D).QueryPoint3D(esriSegmentExtension.esriNoExtension, polylineLength - 2 * _searchTolerance, false, _outPoint);
                }

                secondCalibrationPoint.Segment = ((ISegmentCollection) routePolyline).SegmentCount - 1;
                InMemoryCP firstCalibrationPoint = calibrationPoints[calibrationPoints.Count - 1];
                double measureDifference;
                // With shifting, the measure is scaled along the rate from the last remaining
                // point to the shifted location. Example: last point at 90 with M 36, moved M 40,
                // length 100, search 0.002: (9.996 * 4) / 10 = 3.9984, so M becomes 39.9984.
                // Without shifting, the ratio is 1 and M is unchanged.
                if (shiftForClosedLoop)
                {
                    measureDifference = (polylineLength - 2*_searchTolerance - firstCalibrationPoint.Distance)*
                                          (secondCalibrationPoint.Measure - firstCalibrationPoint.Measure)/
                                          (polylineLength - firstCalibrationPoint.Distance);
                    secondCalibrationPoint.X = _outPoint.X;
                    secondCalibrationPoint.Y = _outPoint.Y;
                }
                else
                {
                    measureDifference = (polylineLength - firstCalibrationPoint.Distance) *
                                          (secondCalibrationPoint.Measure - firstCalibrationPoint.Measure) /
                                          (polylineLength - firstCalibrationPoint.Distance);
                }
                // A zero denominator (last point already at the full length) yields infinity or
                // NaN, and the original measure is kept.
                if (!double.IsInfinity(measureDifference) && !double.IsNaN(measureDifference))
                {
                    secondCalibrationPoint.Measure = firstCalibrationPoint.Measure + measureDifference;
                }
                // The point is appended as the new end, and its shifted location is saved for
                // removal after calibration.
                calibrationPoints.Add(secondCalibrationPoint);

                // We need to stick with the closed loop doing: we need to save the point we will remove later
                _auxiliaryVertex = _outPoint.Clone();
            }
            else if (thereIsACalibrationPointAtPolylineLength)
            {
                int indexOfSecondCalibrationPoint;
                // A pair sits at the full length; one point moves to distance 0. Ascending
                // sequences move the lower measure, descending ones the higher.
                if (zeroDistancePair.FirstCalibrationPoint.Measure > zeroDistancePair.NextCalibrationPoint.Measure)
                {
                    //Using the "original" points from the polyline
                    indexOfSecondCalibrationPoint = isCPSequenceAscending ?
                        calibrationPoints.IndexOf(zeroDistancePair.NextCalibrationPoint) :
                        calibrationPoints.IndexOf(zeroDistancePair.FirstCalibrationPoint);
                }
                else
                {
                    //Using the "original" points from the polyline
                    indexOfSecondCalibrationPoint = isCPSequenceAscending ?
                        calibrationPoints.IndexOf(zeroDistancePair.FirstCalibrationPoint) :
                        calibrationPoints.IndexOf(zeroDistancePair.NextCalibrationPoint);
                }

                //We need to relocate the calibration point at the "beginning" of the closed circuit
                InMemoryCP secondCalibrationPoint = calibrationPoints[indexOfSecondCalibrationPoint];
                calibrationPoints.RemoveAt(indexOfSecondCalibrationPoint);
                secondCalibrationPoint.Distance = 0;

                if (!use3D)
                {
                    // The start counterpart is placed 2 * _searchTolerance after the start.
                    routePolyline.QueryPoint(esriSegmentExtension.esriNoExtension, 2*_searchTolerance, false, _outPoint);
                }
                else
                {
                    (routePolyline as ICurve3D).QueryPoint3D(esriSegmentExtension.esriNoExtension, 2 * _searchTolerance, false, _outPoint);
                }

                secondCalibrationPoint.Segment = 0; // Point will be located on the first geometry segment
                InMemoryCP firstCalibrationPoint = calibrationPoints[0];
                double measureDifference;
                if (shiftForClosedLoop)
                {
                    // Example: first remaining point at 10 with M 4, moved M 0, search 0.002:
                    // (9.996 * 4) / 10 = 3.9984, so M becomes 4 - 3.9984 = 0.0016. A first point
                    // at distance 0 divides by zero, and the original measure is kept.
                    measureDifference = (firstCalibrationPoint.Distance - 2*_searchTolerance)*
                                          (firstCalibrationPoint.Measure - secondCalibrationPoint.Measure)/
                                          firstCalibrationPoint.Distance;
                    secondCalibrationPoint.X = _outPoint.X;
                    secondCalibrationPoint.Y = _outPoint.Y;
                }
                else
                {
                    measureDifference = firstCalibrationPoint.Distance *
                                          (firstCalibrationPoint.Measure - secondCalibrationPoint.Measure) / 
                                          firstCalibrationPoint.Distance;
                }
                if (!double.IsInfinity(measureDifference) && !double.IsNaN(measureDifference))
                {
                    secondCalibrationPoint.Measure = firstCalibrationPoint.Measure - measureDifference;
                }

                // The point becomes the new first entry, and its shifted location is saved for
                // removal after calibration.
                calibrationPoints.Insert(0, secondCalibrationPoint);

                // We need to stick with the closed loop doing: we need to save the point we will remove later
                _auxiliaryVertex = _outPoint.Clone();
            }
        }

        /// <summary>
        /// This method extrapolates a new measure if one is needed for a point. If a new
        ///   measure cannot be calculated, the measure will be defaulted to NaN which needs
        ///   to be handled.
        /// </summary>
        /// <param name="routePolyline"></param>
        /// <param name="calibrationPoints"></param>
        /// <param name="extrapolateAtBegin"></param>
        /// <param name="polylineLength"></param>
        /// <returns></returns>
        private double extrapolateMeasure(IPolyline routePolyline, List<InMemoryCP> calibrationPoints, bool extrapolateAtBegin, double polylineLength)
        {
            // Needs at least two points, since indexes 1 and Count - 2 are read; NaN is returned
            // only if the arithmetic produces it.
            double measureToUse = double.NaN;

            // Begin case: M1 - d1 / (d2 - d1) * (M2 - M1). Example: d 10 with M 110 and d 30 with
            // M 130 give 110 - 0.5 * 20 = 100 at distance 0.
            if (extrapolateAtBegin)
            {
                //Get the first two points available in the list to check for points at the same distance.
                InMemoryCP firstPoint = calibrationPoints[0];
                InMemoryCP secondPoint = calibrationPoints[1];

                int index = 1;
                //This loop compared the First point to All the Next points until a point
                //   is found that isn't at the same distance away
                while (Math.Round(Math.Abs(firstPoint.Distance - secondPoint.Distance),
                           _numberOfSignificantDigits) <= _roundedXYTolerance * 2)
                {
                    index++;
                    // Leaving the loop at the list end keeps secondPoint on the last point, which
                    // may still share the first point's distance.
                    if (index == calibrationPoints.Count) break;
                    secondPoint = calibrationPoints[index];
                }

                //We have multiple points at the same location, look at the 
                //   "second" point (that is not at the same location) and the last point
                //   in the collection rather than the first and second.
                if (firstPoint.Distance == secondPoint.Distance)
                {
                    // Identical distances give no slope, so the two measures are averaged.
                    measureToUse = (firstPoint.Measure + secondPoint.Measure) / 2;
                }
                else
                {
                    //Make sure we cannot divide by zero
                    measureToUse = firstPoint.Measure - (firstPoint.Distance / (secondPoint.Distance - firstPoint.Distance)) *
                                   (secondPoint.Measure - firstPoint.Measure);
                }
            }
            else
            {
                //Get the last two points available in the list to check for points at the same distance.
                InMemoryCP lastPoint = calibrationPoints[calibrationPoints.Count - 1];
                // End case: ML + (L - dL) / (dL - d2) * (ML - M2). Example: length 100, last point
                // at 80 with M 180, previous at 60 with M 160, gives 180 + 1 * 20 = 200.
                InMemoryCP secondToLastPoint = calibrationPoints[calibrationPoints.Count - 2];

                int index = calibrationPoints.Count - 2;
                //This loop compared the Last point to All the Previous points until a point
                //   is found that isn't at the same distance away
                while (Math.Round(Math.Abs(lastPoint.Distance - secondToLastPoint.Distance),
                           _numberOfSignificantDigits) <= _roundedXYTolerance * 2)
                {
                    index = index - 1;
                    // Leaving at index -1 keeps the comparison point on the first element.
                    if (index < 0) break;
                    secondToLastPoint = calibrationPoints[index];
                }

                //We have multiple points at the same location, look at the 
                //   "second point from the end of the list" (that is not at 
                //   the same location) and the last point in the collection.
                if (lastPoint.Distance == secondToLastPoint.Distance)
                {
                    measureToUse = (lastPoint.Measure + secondToLastPoint.Measure) / 2;
                }
                else
                {
                    //Make sure we cannot divide by zero
                    measureToUse = lastPoint.Measure + ((polylineLength - lastPoint.Distance) / (lastPoint.Distance - secondToLastPoint.Distance)) *
                                   (lastPoint.Measure - secondToLastPoint.Measure);
                }
            }

            return measureToUse;
        }
        #endregion


        #region Sort Calibration Points in Ascending Sequence
        //Evaluates the _calibration Points are in order smallest to largest
        public bool GetCalibrationPointSequence(List<InMemoryCP> calibrationPoints)
        {
            //This method only works if it is sent a sorted list of calibration points.
            //   The routine that called this method should have done that.
            bool returnValue = true;
            // Collects points at distinct distances. When a point and its successor overlap, the
            // last collected point is removed and the successor is skipped. Returns false if any
            // collected measure drops, and true otherwise, including for empty or one-point lists.
            // Example: distances 0, 10, 20 with Ms 5, 3, 1 give false.
            List<InMemoryCP> pointsToEvaluate = new List<InMemoryCP>();
            for (int i = 0; i < calibrationPoints.Count - 1; i++)
            {
                InMemoryCP firstPoint = calibrationPoints[i];

                if (Math.Round(Math.Abs(firstPoint.Distance - calibrationPoints[i + 1].Distance), _numberOfSignificantDigits) > _roundedXYTolerance)
                {
                    //The calibratio point distances are different
                    // add the first at first iteration
                    if (pointsToEvaluate.Count == 0)
                    {
                        pointsToEvaluate.Add(firstPoint);
                    }

                    pointsToEvaluate.Add(calibrationPoints[i + 1]);
                }
                else
                {
                    //The calibration pointss are overlapping
                    //remove the last item that was in the list...
                    if (pointsToEvaluate.Count > 0)
                    {
                        pointsToEvaluate.RemoveAt(pointsToEvaluate.Count - 1);
                    }

                    // Skips the overlapping partner so neither point of the pair is evaluated.
                    i++;
                }
            }

            for (int i = 0; i < pointsToEvaluate.Count - 1; i++)
            {
                if (pointsToEvaluate[i].Measure > pointsToEvaluate[i + 1].Measure)
                {
                    returnValue = false;
                }
            }

            return returnValue;
        }

        /// <summary>
        /// This method identifies "calibration point pairs" that are at the same
        ///    or at nearly the same distances (overlaps) and moves them
        ///    so they are in an "ascedning/descending" list properly.
        /// </summary>
        /// <param name="calibrationPoints"></param>
        /// <returns></returns>
        private List<InMemoryCP> sortCalibrationPointsWithOverlaps(List<InMemoryCP> calibrationPoints)
        {
            // Walks the distance-sorted input and appends each point. A point within tolerance of
            // the last output point is instead inserted before it, swapping the tie pair, when the
            // surrounding measures call for it. Example: d 0 M 10, d 50 M 5, d 50 M 8, d 100 M 0
            // becomes M 10, 8, 5, 0, a consistent descending run.
            List<InMemoryCP> sortedCalibrationPoints = new List<InMemoryCP>();
            bool wasAdded = false;
            for (int i = 0; i < calibrationPoints.Count; i++)
            {
                InMemoryCP iPoint = calibrationPoints[i];
                if (sortedCalibrationPoints.Count == 0)
                {
                    //The first iteration, add the point
                    sortedCalibrationPoints.Add(iPoint);
                }
                else
                {
                    double diffTolerance = Math.Round(Math.Abs(iPoint.Distance - sortedCalibrationPoints[sortedCalibrationPoints.Count - 1].Distance),
                        _numberOfSignificantDigits);
                    wasAdded = false;
                    if (diffTolerance <= _roundedXYTolerance)
                    {
                        //Dual Point Values are similar and the sort was not initially the same

                        //Check for an evenly distributed cluster of calibration points
                        bool doNotSort = true;
                        if (sortedCalibrationPoints.Count > 1)
                        {
                            // The tie pair is reordered when the point before the last output
                            // point has a higher measure than that point and no higher measure
                            // than the current one.
                            if ((sortedCalibrationPoints[sortedCalibrationPoints.Count - 2].Measure >
                                 sortedCalibrationPoints[sortedCalibrationPoints.Count - 1].Measure) &&
                                (sortedCalibrationPoints[sortedCalibrationPoints.Count - 2].Measure <=
                                 iPoint.Measure))
                            {
                                doNotSort = false;
                            }
                        }

                        // The same applies when the next input point's measure lies above the last
                        // output measure and at or below the current one.
                        if ((calibrationPoints.Count > i + 1) &&
                            (calibrationPoints[i + 1].Measure >
                             sortedCalibrationPoints[sortedCalibrationPoints.Count - 1].Measure) &&
                            (calibrationPoints[i + 1].Measure <= iPoint.Measure))
                        {
                            doNotSort = false;
                        }

                        if (doNotSort)
                        {
                            // With no neighbour conflict, the ascending tie order from the sort is
                            // kept unless the nearby trend is descending. That trend is read from
                            // the previous two output points, from the first distance gap after
                            // this point, or from the last point when near the end.
                            bool shiftWasAscending = true;
                            if (sortedCalibrationPoints.Count > 2)
                            {
                                if (sortedCalibrationPoints[sortedCalibrationPoints.Count - 3].Measure >
                                     sortedCalibrationPoints[sortedCalibrationPoints.Count - 2].Measure)
                                {
                                    shiftWasAscending = false;
                                }
                            }
                            else if (calibrationPoints.Count > i + 2)
                            {
                                //The above section is used for points scattered evenly along the line
                                for (int j = i+1; j < calibrationPoints.Count - 1; j++)
                                {
                                    //Overlapped/Clustered Section Testing
                                    if (Math.Round(Math.Abs(calibrationPoints[j].Distance - calibrationPoints[j + 1].Distance), _numberOfSignificantDigits) > _roundedXYTolerance)
                                    {
                                        //Looped through the overlapped/clustered section
                                        if (calibrationPoints[j].Measure > calibrationPoints[j + 1].Measure)
                                        {
                                            shiftWasAscending = false; 
                                        }

                                        break;
                                    }
                                }
                            }
                            else if ((sortedCalibrationPoints.Count == 2) && (calibrationPoints.Count == i + 2))
                            {
                                if (sortedCalibrationPoints[sortedCalibrationPoints.Count - 2].Measure >
                                     calibrationPoints[i + 1].Measure)
                                {
                                    shiftWasAscending = false;
                                }
                            }
                            else if ((sortedCalibrationPoints.Count == 2) && (calibrationPoints.Count == i))
                            {
                                if (sortedCalibrationPoints[sortedCalibrationPoints.Count - 2].Measure >
                                     sortedCalibrationPoints[i - 1].Measure)
                                {
                                    shiftWasAscending = false;
                                }
                            }
                            else if ((sortedCalibrationPoints.Count == 1) && (calibrationPoints.Count == i + 2) &&
                                     (iPoint.Measure > calibrationPoints[i + 1].Measure))
                            {
                                shiftWasAscending = false;
                            }


                            if (!shiftWasAscending)
                            {
                                wasAdded = true;
                            }
                        }
                        else
                        {
                            // Okay, doNotSort is false which means we do not want to use CPs in currently intra order of CPs
                            // check if we want to shift CP "up" or "down"
                            if (sortedCalibrationPoints.Count >= 3)
                            {
                                // there are checked CPs in the collection
                                bool shiftUp = sortedCalibrationPoints[sortedCalibrationPoints.Count - 3].Measure <=
                                       sortedCalibrationPoints[sortedCalibrationPoints.Count - 2].Measure;
                                if (shiftUp && (iPoint.Measure > sortedCalibrationPoints[sortedCalibrationPoints.Count - 1].Measure))
                                {
                                    // we need to insert the point as next-to-last (shift up)
                                    wasAdded = true;
                                }
                                else if (!shiftUp && (iPoint.Measure < sortedCalibrationPoints[sortedCalibrationPoints.Count - 1].Measure))
                                {
                                    // we need to insert the point as next-to-last (shift down)
                                    wasAdded = true;
                                }
                            }

                            if ((i < calibrationPoints.Count - 1) && sortedCalibrationPoints.Count > 1)
                            {
                                bool shiftUp = calibrationPoints[i + 1].Measure >=
                                       sortedCalibrationPoints[sortedCalibrationPoints.Count - 2].Measure;
                                if (shiftUp && (iPoint.Measure < sortedCalibrationPoints[sortedCalibrationPoints.Count - 1].Measure))
                                {
                                    // we need to insert the point as next-to-last (shift up)
                                    wasAdded = true;
                                }
                                else if (!shiftUp && (iPoint.Measure > sortedCalibrationPoints[sortedCalibrationPoints.Count - 1].Measure))
                                {
                                    // we need to insert the point as next-to-last (shift down)
                                    wasAdded = true;
                                }
                            }

                            if (i < calibrationPoints.Count - 2)
                            {
                                //The above section is used for points scattered evenly along the line
                                var shiftUp = true;
                                for (int j = i + 1; j < calibrationPoints.Count - 1; j++)
                                { 
                                    //Overlapped/Clustered Section Testing
                                    if (Math.Round(Math.Abs(calibrationPoints[j].Distance - calibrationPoints[j + 1].Distance), _numberOfSignificantDigits) > _roundedXYTolerance)
                                    {
                                        //Looped through the overlapped/clustered section
                                        if (calibrationPoints[j].Measure > calibrationPoints[j + 1].Measure)
                                        {
                                            shiftUp = false;
                                        }

                                        break;
                                    }
                                }
                                
                                if (shiftUp && iPoint.Measure > sortedCalibrationPoints[sortedCalibrationPoints.Count - 1].Measure)
                                {
                                    // we need to insert the point as next-to-last (shift up)
                                    wasAdded = true;
                                }
                                else if (!shiftUp && iPoint.Measure < sortedCalibrationPoints[sortedCalibrationPoints.Count - 1].Measure)
                                {
                                    // we need to insert the point as next-to-last (shift down)
                                    wasAdded = true;
                                }
                            }

                            // Near the end of a short list, the point is swapped when its measure
                            // is closer to the first output measure than the last output point's
                            // measure is.
                            if (sortedCalibrationPoints.Count == 2 && i == calibrationPoints.Count - 1 && 
                                Math.Abs(sortedCalibrationPoints[sortedCalibrationPoints.Count - 2].Measure - 
                                         sortedCalibrationPoints[sortedCalibrationPoints.Count - 1].Measure) > 
                                Math.Abs(sortedCalibrationPoints[sortedCalibrationPoints.Count - 2].Measure - iPoint.Measure))
                            {
                                wasAdded = true;
                            }

                            if (sortedCalibrationPoints.Count == 1 && i + 2 == calibrationPoints.Count && 
                                 Math.Abs(calibrationPoints[calibrationPoints.Count - 1].Measure -
                                           sortedCalibrationPoints[sortedCalibrationPoints.Count - 1].Measure) <
                                 Math.Abs(calibrationPoints[calibrationPoints.Count - 1].Measure - iPoint.Measure))
                            {
                                wasAdded = true;
                            }

                        }

                        if (wasAdded)
                        {
                            // Inserting before the last element swaps the order of the tie pair.
                            sortedCalibrationPoints.Insert(sortedCalibrationPoints.Count - 1, iPoint);
                        }
                    }
                    
                    if (!wasAdded)
                    {
                        // Points without a swap, including every point not within tolerance of its
                        // predecessor, are appended in input order.
                        sortedCalibrationPoints.Add(iPoint);
                    }
                }
            }

            return sortedCalibrationPoints;
        }

        #endregion
    }
}
