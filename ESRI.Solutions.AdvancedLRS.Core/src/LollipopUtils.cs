using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.SchemaManagement;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using NLog;

namespace ESRI.Solutions.AdvancedLRS.Core
{
    public static class LollipopUtils
    {
        /// <summary>
        /// Determines if the given polyline has lollipop shape (multi-part or single-part)
        /// </summary>
        /// <param name="polyline"></param>
        /// <returns></returns>
        public static bool IsLollipop(this IPolyline polyline)
        {
            IPolyline polyline1, polyline2;
            bool startsOnStick;
            return IsMultiPartLollipop(polyline, out polyline1, out polyline2, out startsOnStick) ||
                   IsSinglePartLollipop(polyline, out polyline1, out polyline2, out startsOnStick);
        }

        /// <summary>
        /// Determines if the given polyline has lollipop shape (multi-part or single-part)
        /// </summary>
        /// <param name="polyline"></param>
        /// <param name="polyline1">The first section of the lollipop (ball or stick)</param>
        /// <param name="polyline2">The second section of the lollipop (ball or stick)</param>
        /// <param name="startsOnStick"></param>
        /// <returns></returns>
        public static bool IsLollipop(this IPolyline polyline, out IPolyline polyline1, out IPolyline polyline2, out bool startsOnStick)
        {
            return IsMultiPartLollipop(polyline, out polyline1, out polyline2, out startsOnStick) ||
                   IsSinglePartLollipop(polyline, out polyline1, out polyline2, out startsOnStick);
        }

        /// <summary>
        /// If the given polyline is a Lollipop and the given point is shared between the stick and the ball, returns true;
        /// otherwise, returns false.
        /// </summary>
        /// <param name="polyline"></param>
        /// <param name="point"></param>
        /// <returns></returns>
        public static bool IsLollipopSharedPoint(this IPolyline polyline, IPoint point)
        {
            IPolyline polyline1, polyline2;
            bool startsOnStick;
            if (IsMultiPartLollipop(polyline, out polyline1, out polyline2, out startsOnStick) ||
                IsSinglePartLollipop(polyline, out polyline1, out polyline2, out startsOnStick))
            {
                // Polyline1 always ends at the junction in both shapes: the stick ends at the
                // ball, or the ball closes at the point where the stick starts.
                if (polyline1.ToPoint.TouchesPoint(point))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Determines if the given polyline has a multi-part lollipop shape; if yes, deconstructs the shape into
        /// lollipop ball and lollipop stick.
        /// </summary>
        /// <param name="polyline"></param>
        /// <param name="polyline1">The first section of the lollipop (ball or stick)</param>
        /// <param name="polyline2">The second section of the lollipop (ball or stick)</param>
        /// <param name="startsOnStick"></param>
        /// <returns></returns>
        public static bool IsMultiPartLollipop(IPolyline polyline, out IPolyline polyline1, out IPolyline polyline2, out bool startsOnStick)
        {
            polyline1 = null;
            polyline2 = null;
            startsOnStick = false;

            try
            {
                if (polyline == null || polyline.IsEmpty)
                {
                    return false;
                }

                var geometryCollection = polyline as IGeometryCollection;
                if (geometryCollection.GeometryCount <= 1)
                {
                    return false;
                }

                // Stick-first case: the last part must be a closed ring whose start and end both
                // equal the end of the part before it.
                var path1 = geometryCollection.Geometry[geometryCollection.GeometryCount - 2] as IPath;
                var path2 = geometryCollection.Geometry[geometryCollection.GeometryCount - 1] as IPath;
                var relationalOperator = path1.ToPoint as IRelationalOperator;
                if (path2.IsClosed &&
                    relationalOperator.Equals(path2.FromPoint) &&
                    relationalOperator.Equals(path2.ToPoint))
                {
                    polyline1 = polyline.Clone<IPolyline>();
                    var geometryCollection1 = polyline1 as IGeometryCollection;
                    // Polyline1 keeps every part but the last (the stick); polyline2 keeps only
                    // the last part (the ball).
                    geometryCollection1.RemoveGeometries(geometryCollection1.GeometryCount - 1, 1);
                    geometryCollection1.GeometriesChanged();

                    polyline2 = polyline.Clone<IPolyline>();
                    var geometryCollection2 = polyline2 as IGeometryCollection;
                    geometryCollection2.RemoveGeometries(0, geometryCollection2.GeometryCount - 1);
                    geometryCollection2.GeometriesChanged();

                    startsOnStick = true;
                    return true;
                }

                // Ball-first case: the first part is closed and the second part starts on it.
                path1 = geometryCollection.Geometry[0] as IPath;
                path2 = geometryCollection.Geometry[1] as IPath;
                relationalOperator = path2.FromPoint as IRelationalOperator;
                if (path1.IsClosed &&
                    relationalOperator.Equals(path1.FromPoint) &&
                    relationalOperator.Equals(path1.ToPoint))
                {
                    polyline1 = polyline.Clone<IPolyline>();
                    var geometryCollection1 = polyline1 as IGeometryCollection;
                    // Polyline1 keeps only the first part (the ball); polyline2 keeps every part
                    // after it.
                    geometryCollection1.RemoveGeometries(1, geometryCollection1.GeometryCount - 1);
                    geometryCollection1.GeometriesChanged();

                    polyline2 = polyline.Clone<IPolyline>();
                    var geometryCollection2 = polyline2 as IGeometryCollection;
                    geometryCollection2.RemoveGeometries(0, 1);
                    geometryCollection2.GeometriesChanged();

                    startsOnStick = false;
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Determines if the given polyline has a single-part lollipop shape; if yes, deconstructs the shape into
        /// lollipop ball and lollipop stick.
        /// </summary>
        /// <param name="polyline"></param>
        /// <param name="polyline1">The first section of the lollipop (ball or stick)</param>
        /// <param name="polyline2">The second section of the lollipop (ball or stick)</param>
        /// <param name="startsOnStick"></param>
        /// <returns></returns>
        public static bool IsSinglePartLollipop(IPolyline polyline, out IPolyline polyline1, out IPolyline polyline2, out bool startsOnStick)
        {
            polyline1 = null;
            polyline2 = null;
            startsOnStick = false;

            try
            {
                if (polyline == null || polyline.IsEmpty)
                {
                    return false;
                }

                var geometryCollection = polyline as IGeometryCollection;
                var pointCollection = polyline as IPointCollection;
                if (geometryCollection.GeometryCount != 1 || pointCollection.PointCount < 4)
                {
                    return false;
                }

                // This call mutates the caller's polyline by inserting a vertex where the stick
                // meets the ball, so the vertex HitTest below can find the junction even when the
                // end lies mid-segment.
                AddVertexForSinglePartLollipop(polyline);

                // Tests if the first or the last vertex is shared by one of the inner vertices
                var point1 = pointCollection.Point[0];
                var point2 = pointCollection.Point[pointCollection.PointCount - 1];
                // The end points are removed from the clone so that each end does not hit itself;
                // only an inner vertex touching an end marks the junction.
                var polylineClone = polyline.Clone<IPolyline>();
                (polylineClone as IPointCollection).RemovePoints(0, 1);
                (polylineClone as IPointCollection).RemovePoints((polylineClone as IPointCollection).PointCount - 1, 1);
                double distance = 0;
                int part = 0, segment = 0;
                bool offset = false;
                var testPoint = new PointClass();
                var hitTest = polylineClone as IHitTest;

                if (hitTest.HitTest(point1, 0, esriGeometryHitPartType.esriGeometryPartVertex,
                        testPoint, ref distance, ref part, ref segment, ref offset) ||
                    hitTest.HitTest(point2, 0, esriGeometryHitPartType.esriGeometryPartVertex,
                        testPoint, ref distance, ref part, ref segment, ref offset))
                {
                    polyline1 = polyline.Clone<IPolyline>();
                    var segmentCollection1 = polyline1 as ISegmentCollection;
                    // The first hit of the two HitTests sets segment, the index in the clone whose
                    // first and last points were removed, so segment + 1 vertices lead to the
                    // shared vertex. Polyline1 keeps segments 0..segment, which ends on the shared
                    // point, and polyline2 keeps the rest.
                    segmentCollection1.RemoveSegments(segment + 1, segmentCollection1.SegmentCount - segment - 1, false);
                    segmentCollection1.SegmentsChanged();

                    polyline2 = polyline.Clone<IPolyline>();
                    var segmentCollection2 = polyline2 as ISegmentCollection;
                    segmentCollection2.RemoveSegments(0, segment + 1, false);
                    segmentCollection2.SegmentsChanged();
                    // If the first section closes on itself it is the ball, so the route starts on
                    // the ball; an open first section means the route starts on the stick.
                    startsOnStick = !polyline1.IsClosed;

                    return true;
                }

                polylineClone.FinalReleaseComObject();

                return false;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// If the given polyline is a single-part lollipop, ensures that there is a vertex where the stick
        /// meets the ball. 
        /// If such a vertex already exists, nothing is done. If it doesn't, adds it.
        /// The return value indicates if a vertex has been added.
        /// Output polyline is flagged as known simple.
        /// </summary>
        /// <param name="polyline"></param>
        /// <returns></returns>
        public static bool AddVertexForSinglePartLollipop(IPolyline polyline)
        {
            try
            {
                if (polyline == null || polyline.IsEmpty)
                {
                    return false;
                }

                var geometryCollection = polyline as IGeometryCollection;
                var pointCollection = polyline as IPointCollection;
                var segmentCollection = polyline as ISegmentCollection;

                if (geometryCollection.GeometryCount != 1 || pointCollection.PointCount < 4)
                {
                    return false;
                }

                IPoint point = pointCollection.Point[0];
                IPolyline polylineClone = polyline.Clone<IPolyline>();
                IPointCollection polylineCloneVs = polylineClone as IPointCollection;
                // The start point is removed so the HitTest below looks only for a later place on
                // the line that touches the start, which is where the stick meets the ball.
                polylineCloneVs.RemovePoints(0, 1);

                bool bSplit;
                int newPartIndex, newPointIndex;
                double distance = 0;
                int part = 0, segment = 0;
                bool offset = false;
                IPoint testPoint = new PointClass();
                if ((polylineClone as IHitTest).HitTest(point, 0, esriGeometryHitPartType.esriGeometryPartBoundary,
                    testPoint, ref distance, ref part, ref segment, ref offset))
                {
                    // The clone, which lacks the first point, is split at the start point; the new
                    // vertex takes the start point's Z so that 3D lengths stay continuous across
                    // the junction.
                    polylineClone.SplitAtPoint(point, true, false, out bSplit, out newPartIndex, out newPointIndex);
                    if (bSplit)
                    {
                        IPoint pointClone = polylineCloneVs.Point[newPointIndex];
                        pointClone.Z = point.Z;
                        polylineCloneVs.ReplacePoints(newPointIndex, 1, 1, ref pointClone);
                        // The clone's segments replace all segments after the first one, so the
                        // original first segment, which runs from the removed start point, is kept
                        // ahead of them.
                        segmentCollection.ReplaceSegmentCollection(1, segmentCollection.SegmentCount - 1,
                            polylineClone as ISegmentCollection);
                        (polyline as ITopologicalOperator2).IsKnownSimple = true;
                    }

                    return bSplit;
                }

                polylineClone.FinalReleaseComObject();

                IPoint point1 = pointCollection.Point[pointCollection.PointCount - 1];
                polylineClone = polyline.Clone<IPolyline>();
                polylineCloneVs = polylineClone as IPointCollection;
                polylineCloneVs.RemovePoints(polylineCloneVs.PointCount - 1, 1);

                if ((polylineClone as IHitTest).HitTest(point1, 0, esriGeometryHitPartType.esriGeometryPartBoundary,
                    testPoint, ref distance, ref part, ref segment, ref offset))
                {
                    // Same split as above, done for the end point when the start point does not
                    // touch the line.
                    polylineClone.SplitAtPoint(point1, true, false, out bSplit, out newPartIndex, out newPointIndex);
                    if (bSplit)
                    {
                        IPoint pointClone = polylineCloneVs.Point[newPointIndex];
                        pointClone.Z = point1.Z;
                        polylineCloneVs.ReplacePoints(newPointIndex, 1, 1, ref pointClone);
                        // All segments but the last are replaced by the split clone, so the
                        // original last segment, which ends at the removed end point, stays at the
                        // end.
                        segmentCollection.RemoveSegments(0, segmentCollection.SegmentCount - 1, false);
                        segmentCollection.InsertSegmentCollection(0, polylineClone as ISegmentCollection);
                        segmentCollection.SegmentsChanged();
                        (polyline as ITopologicalOperator2).IsKnownSimple = true;
                    }

                    return bSplit;
                }

                polylineClone.FinalReleaseComObject();
                return false;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Determines if the given polyline forms a self-closing loop:
        /// 1) single-part: just check whether it's closed
        /// 2) multi-part:
        ///     a) Start point from the 1st part is shared by one of the parts
        ///     b) End point from the 1st part is shared by another of the parts
        ///     c) End point of one of the parts matches the start point of another part
        /// </summary>
        /// <param name="polyline"></param>
        /// <returns></returns>
        public static bool IsSelfclosingLoop(this IPolyline polyline)
        {
            IPolyline singlePartLoop;
            return IsSelfclosingLoop(polyline, out singlePartLoop);
        }

        /// <summary>
        /// Determines if the given polyline forms a self-closing loop:
        /// 1) single-part: just check whether it's closed
        /// 2) multi-part:
        ///     a) Start point from the 1st part is shared by one of the parts
        ///     b) End point from the 1st part is shared by another of the parts
        ///     c) End point of one of the parts matches the start point of another part
        ///     
        /// If the input geometry is considered a self-closing loop, the output singlePartLoop geometry
        /// is a ring made up of all the parts of the input.
        /// </summary>
        /// <param name="polyline"></param>
        /// <param name="singlePartLoop">A single-part polyline, if ring is such</param>
        /// <returns></returns>
        public static bool IsSelfclosingLoop(this IPolyline polyline, out IPolyline singlePartLoop)
        {
            singlePartLoop = null;

            try
            {
                if (polyline == null || polyline.IsEmpty)
                {
                    return false;
                }

                var polylineGc = polyline as IGeometryCollection;
                if (polylineGc.GeometryCount == 1)
                {
                    singlePartLoop = polyline;
                    return polyline.IsClosed;
                }

                PartOrderHelper[,] fromToPartArray;
                if (!GetFromToMatrix(polylineGc, out fromToPartArray))
                {
                    return false;
                }

                singlePartLoop = polyline.Clone<IPolyline>();
                singlePartLoop.SetEmpty();
                // Slot [0, 1] holds the part that is joined to the end of part 0, so walking
                // starts from part 0's end; the loop then adds the other GeometryCount - 1 parts.
                PartOrderHelper pr = fromToPartArray[0, 1];

                var partClone = polylineGc.Geometry[0].Clone<IGeometry>() as ISegmentCollection;
                (singlePartLoop as ISegmentCollection).AddSegmentCollection(partClone);
                for (int i = 0; i < polylineGc.GeometryCount - 1; i++)
                {
                    partClone = polylineGc.Geometry[pr.PartIndex].Clone<IGeometry>() as ISegmentCollection;
                    // A part reached at its start is added as is, and the walk moves on from its
                    // end [.., 1]. A part reached at its end is reversed, and the walk moves on
                    // from its start [.., 0].
                    if (pr.FromPoint)
                    {
                        pr = fromToPartArray[pr.PartIndex, 1];
                    }
                    else
                    {
                        (partClone as ICurve).ReverseOrientation();
                        pr = fromToPartArray[pr.PartIndex, 0];
                    }
                    (singlePartLoop as ISegmentCollection).AddSegmentCollection(partClone);
                }
                (singlePartLoop as ISegmentCollection).SegmentsChanged();

                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Helps in tracking the ordering of the loop's distinct parts
        /// </summary>
        private class PartOrderHelper
        {
            /// <summary>
            /// The part index
            /// </summary>
            public int PartIndex;
            /// <summary>
            /// True, if the path's start point is shared
            /// </summary>
            public bool FromPoint;
        }

        /// <summary>
        /// Maps all paths based on their sharing of points as starting points
        /// </summary>
        /// <param name="polylineGc"></param>
        /// <param name="fromToMatrix"></param>
        /// <returns></returns>
        private static bool GetFromToMatrix(IGeometryCollection polylineGc, out PartOrderHelper[,] fromToMatrix)
        {
            // Row i holds the neighbor joined to part i's start in column 0 and the neighbor
            // joined to its end in column 1. Each end may be shared only once, so a second match
            // returns false.
            fromToMatrix = new PartOrderHelper[polylineGc.GeometryCount, 2];
            for (int i = 0; i < polylineGc.GeometryCount - 1; i++)
            {
                var path1 = polylineGc.Geometry[i] as IPath;
                var relationalOperator1 = path1.FromPoint as IRelationalOperator;
                var relationalOperator2 = path1.ToPoint as IRelationalOperator;
                for (int j = i + 1; j < polylineGc.GeometryCount; j++)
                {
                    var path2 = polylineGc.Geometry[j] as IPath;
                    if (relationalOperator1.Equals(path2.FromPoint))
                    {
                        if (fromToMatrix[i, 0] != null || fromToMatrix[j, 0] != null)
                        {
                            return false;
                        }
                        // FromPoint tells whether the neighbor is touched at its own start point,
                        // which is what the walk in IsSelfclosingLoop uses to orient each part.
                        fromToMatrix[i, 0] = new PartOrderHelper { PartIndex = j, FromPoint = true };
                        fromToMatrix[j, 0] = new PartOrderHelper { PartIndex = i, FromPoint = true };
                    }
                    if (relationalOperator1.Equals(path2.ToPoint))
                    {
                        if (fromToMatrix[i, 0] != null || fromToMatrix[j, 1] != null)
                        {
                            return false;
                        }
                        fromToMatrix[i, 0] = new PartOrderHelper { PartIndex = j, FromPoint = false };
                        fromToMatrix[j, 1] = new PartOrderHelper { PartIndex = i, FromPoint = true };
                    }
                    if (relationalOperator2.Equals(path2.FromPoint))
                    {
                        if (fromToMatrix[i, 1] != null || fromToMatrix[j, 0] != null)
                        {
                            return false;
                        }
                        fromToMatrix[i, 1] = new PartOrderHelper { PartIndex = j, FromPoint = true };
                        fromToMatrix[j, 0] = new PartOrderHelper { PartIndex = i, FromPoint = false };
                    }
                    if (relationalOperator2.Equals(path2.ToPoint))
                    {
                        if (fromToMatrix[i, 1] != null || fromToMatrix[j, 1] != null)
                        {
                            return false;
                        }
                        fromToMatrix[i, 1] = new PartOrderHelper { PartIndex = j, FromPoint = false };
                        fromToMatrix[j, 1] = new PartOrderHelper { PartIndex = i, FromPoint = false };
                    }
                }
            }

            // Every end of every part must be joined to exactly one other end. Otherwise the parts
            // do not form one closed chain, for example when a dangling stick is present.
            bool result = true;
            for (int i = 0; i < polylineGc.GeometryCount; i++) 
            {
                if (fromToMatrix[i, 0] == null)
                {
                    result = false;
                }
                if (fromToMatrix[i, 1] == null)
                {
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// If the input geometry is a single-part loop, this method finds the 2 vertices closest to 
        /// 1/3 and to 2/3 of the loop, and how far along the loop each of them is, using Z values if requested,
        /// and gets the total length of the loop.
        /// Otherwise, the output points are null and the output distances are set to zero.
        /// </summary>
        /// <param name="singlePartLoop"></param>
        /// <param name="use3D"></param>
        public static void GetIntermediatePointsForSelfclosingLoop(this IPolyline singlePartLoop, bool use3D,
                                                                   out IPoint point13, out IPoint point23,
                                                                   out double distance13, out double distance23, out double distanceTotal)
        {
            point13 = null;
            point23 = null;
            distance13 = 0;
            distance23 = 0;
            distanceTotal = 0;

            if (singlePartLoop == null || singlePartLoop.IsEmpty ||
                (singlePartLoop as IGeometryCollection).GeometryCount > 1)
            {
                return;
            }

            int v1, v2;
            double length = use3D ? (singlePartLoop as ICurve3D).Length3D : singlePartLoop.Length;
            // The thirds snap to the nearest vertex, so the returned distances are vertex
            // distances, not exact thirds. For example, on a loop of length 90 with vertices at 0,
            // 25, 40 and 70, the 1/3 target of 30 snaps to 25 and the 2/3 target of 60 snaps to
            // 70.
            GetVertexByDistance(singlePartLoop, 0.3333333333333333 * length, use3D, out v1, out distance13);
            GetVertexByDistance(singlePartLoop, 0.6666666666666666 * length, use3D, out v2, out distance23);
            point13 = (singlePartLoop as IPointCollection).Point[v1].Clone<IPoint>();
            point23 = (singlePartLoop as IPointCollection).Point[v2].Clone<IPoint>();
            distanceTotal = use3D ? (singlePartLoop as ICurve3D).Length3D : singlePartLoop.Length;
        }

        private static void GetVertexByDistance(IPolyline singlePartPolyline, double distance, bool use3D,
                                                out int vertexIndex, out double distanceToVertex)
        {
            vertexIndex = -1;
            distanceToVertex = 0;
            // The bound uses the 3D Length when use3D is true. On failure vertexIndex stays
            // -1.
            if (singlePartPolyline == null || singlePartPolyline.IsEmpty || distance < 0 ||
                distance > (use3D ? (singlePartPolyline as ICurve3D).Length3D : singlePartPolyline.Length) ||
                (singlePartPolyline as IGeometryCollection).GeometryCount > 1)
            {
                return;
            }

            var segmentCollection = singlePartPolyline as ISegmentCollection;
            double sum = 0;
            for (int i = 0; i < segmentCollection.SegmentCount; i++)
            {
                var segment = segmentCollection.Segment[i];
                double segmentLength = use3D ? (segment as ICurve3D).Length3D : segment.Length;
                double sum1 = sum + segmentLength;
                if (distance >= sum && distance <= sum1)
                {
                    // On a tie the later vertex wins.
                    if (Math.Abs(distance - sum) < Math.Abs(distance - sum1))
                    {
                        vertexIndex = i;
                        distanceToVertex = sum;
                    }
                    else
                    {
                        vertexIndex = i + 1;
                        distanceToVertex = sum1;
                    }
                    break;
                }

                sum = sum1;
            }
        }

        /// <summary>
        /// Given NetworkRouteRepository and NetworkRoute objects, finds out if the shape of the self-closing loop route
        /// has increasing measures from its from point to its to point. If not, orientation is reversed.
        /// </summary>
        /// <param name="networkRouteRepository"></param>
        /// <param name="networkRoute"></param>
        /// <returns></returns>
        public static bool FixSelfclosingLoopDirection(NetworkRouteRepository networkRouteRepository, NetworkRoute networkRoute)
        {
            bool result = false;
            var polyline = networkRoute.Shape as IPolyline;
            if (LollipopUtils.IsSelfclosingLoop(polyline))
            {
                IPoint fromPoint = polyline.FromPoint, toPoint = polyline.ToPoint;
                // Only the end measures are compared; the route is reversed when the start carries
                // the higher M.
                if (fromPoint.M > toPoint.M)
                {
                    result = true;
                    polyline.ReverseOrientation();
                    networkRoute.Shape = polyline;
                    networkRouteRepository.Update(networkRoute);
                }
            }
            return result;
        }

        /// <summary>
        /// Given NetworkRouteRepository and NetworkRoute objects, finds out if the shape of the lollipop route
        /// has increasing measures from its from point to its to point. If not, orientation is reversed.
        /// </summary>
        /// <param name="networkRouteRepository"></param>
        /// <param name="networkRoute"></param>
        /// <returns></returns>
        public static bool FixLollipopDirection(NetworkRouteRepository networkRouteRepository, NetworkRoute networkRoute)
        {
            bool result = false;
            var polyline = networkRoute.Shape as IPolyline;
            if (LollipopUtils.IsLollipop(polyline))
            {
                IPoint fromPoint = polyline.FromPoint, toPoint = polyline.ToPoint;
                if (fromPoint.M > toPoint.M)
                {
                    result = true;
                    polyline.ReverseOrientation();
                    networkRoute.Shape = polyline;
                    networkRouteRepository.Update(networkRoute);
                }
            }
            return result;
        }

        /// <summary>
        /// Given a route (can be self-closing loop or a lollipop) and its centerline, orients
        /// centerline in the same direction as the route
        /// </summary>
        /// <param name="routePolyline"></param>
        /// <param name="centerlinePolyline"></param>
        public static void OrientCenterlineGeometry(IPolyline routePolyline, ref IPolyline centerlinePolyline)
        {
            var routeSc = routePolyline as ISegmentCollection;
            var centerlineSc = centerlinePolyline as ISegmentCollection;
            // Fewer than two segments is skipped because head and tail would then be the same
            // segment.
            if (routeSc == null || routeSc.SegmentCount < 2 ||
                centerlineSc == null || centerlineSc.SegmentCount < 2)
            {
                return;
            }

            var routeHead = routePolyline.Clone<IPolyline>();
            (routeHead as ISegmentCollection).RemoveSegments(1, routeSc.SegmentCount - 1, false);
            (routeHead as ISegmentCollection).SegmentsChanged();

            var centerlineHead = centerlinePolyline.Clone<IPolyline>();
            (centerlineHead as ISegmentCollection).RemoveSegments(1, centerlineSc.SegmentCount - 1, false);
            (centerlineHead as ISegmentCollection).SegmentsChanged();

            // If the first segments of the route and the centerline overlap along a line, both
            // already run the same way from the start and the centerline is left as is. The last
            // segments are tested the same way.
            if (!((routeHead as ITopologicalOperator).Intersect(centerlineHead, esriGeometryDimension.esriGeometry1Dimension)
                   as IPolyline).IsNullOrEmpty())
            {
                return;
            }

            var routeTail = routePolyline.Clone<IPolyline>();
            (routeTail as ISegmentCollection).RemoveSegments(0, routeSc.SegmentCount - 1, false);
            (routeTail as ISegmentCollection).SegmentsChanged();

            var centerlineTail = centerlinePolyline.Clone<IPolyline>();
            (centerlineTail as ISegmentCollection).RemoveSegments(0, centerlineSc.SegmentCount - 1, false);
            (centerlineTail as ISegmentCollection).SegmentsChanged();

            if (!((routeTail as ITopologicalOperator).Intersect(centerlineTail, esriGeometryDimension.esriGeometry1Dimension)
                   as IPolyline).IsNullOrEmpty())
            {
                return;
            }

            // The centerline is cloned before it is reversed, so the caller's original object is
            // not changed and the new one is returned through ref.
            centerlinePolyline = centerlinePolyline.Clone<IPolyline>();
            centerlinePolyline.ReverseOrientation();
        }

        /// <summary>
        /// If the given polyline supports Z values, queries map distance from a z-value-enriched distance
        /// </summary>
        /// <param name="polyline"></param>
        /// <param name="distance3D"></param>
        /// <returns></returns>
        public static double Get2dDistance(IPolyline polyline, double distance3D)
        {
            try
            {
                var curve3D = polyline as ICurve3D;
                if (curve3D == null)
                {
                    return distance3D;
                }

                IPoint point3D = new PointClass();
                // The point at the 3D distance is found and then projected back to get its 2D
                // distance along the line.
                curve3D.QueryPoint3D(esriSegmentExtension.esriNoExtension, distance3D, false, point3D);
                IPoint point2D;
                double distance2D;
                polyline.QueryPointAndDistance(point3D, false, out point2D, out distance2D);

                // A zero 2D result for a positive input means the point fell back onto the start
                // of a closed loop, so the full length is used instead.
                if (distance3D > 0 && distance2D == 0)
                {
                    distance2D = polyline.Length;
                }
                return distance2D;
            }
            catch (Exception ex)
            {
                return distance3D;
            }
        }

        /// <summary>
        /// Moves the starting (draw-enabled) vertex of the given (route) polyline to split the self-closing loop at a specific location.
        /// The new starting point is the location of the centerline end calibration point with the lowest M, provided it
        /// coincides with the one with the highest M and the route does not already start there.
        /// </summary>
        /// <param name="centerlinePolylines"></param>
        /// <param name="calibrationPoints"></param>
        /// <param name="routePolyline"></param>
        public static void RestoreFromPointLocationForLoopRoute(List<IPolyline> centerlinePolylines, List<CalibrationPointLight> calibrationPoints, ref IPolyline routePolyline)
        {
            var routeGc = routePolyline as IGeometryCollection;
            if (centerlinePolylines == null || centerlinePolylines.Count < 2 ||
                calibrationPoints == null || calibrationPoints.Count < 2 ||
                routeGc == null || routeGc.GeometryCount != 1 ||
                !IsSelfclosingLoop(routePolyline))
            {
                return;
            }

            double minM = calibrationPoints.Min(cp => cp.M);
            double maxM = calibrationPoints.Max(cp => cp.M);
            if (minM.IsNaNOrInfinity() || maxM.IsNaNOrInfinity())
            {
                return;
            }

            IPoint ppM = null, ppMn = null;
            List<IPoint> existingCalibrationPoints = new List<IPoint>();
            foreach (CalibrationPointLight clbPoint in calibrationPoints)
            {
                IPoint cp = new PointClass() { X = clbPoint.X, Y = clbPoint.Y, Z = clbPoint.Z, 
                                               M = clbPoint.M, SpatialReference = routePolyline.SpatialReference};
                bool pointIsCenterline = false;
                foreach (IPolyline cl in centerlinePolylines)
                {
                    if (cl.FromPoint.TouchesPoint(cp) || cl.ToPoint.TouchesPoint(cp))
                    {
                        pointIsCenterline = true;
                        break;
                    }
                }
                if (pointIsCenterline)
                {
                    existingCalibrationPoints.Add(cp);
                    // The lowest-M and highest-M points count only if they touch a centerline end.
                    // When a loop starts and ends at the same location, both measures sit on the
                    // same point.
                    if (clbPoint.M == minM)
                    {
                        ppM = existingCalibrationPoints.Last();
                    }
                    if (clbPoint.M == maxM)
                    {
                        ppMn = existingCalibrationPoints.Last();
                    }
                }
            }
            if (ppM == null || ppMn == null || !ppM.TouchesPoint(ppMn) || routePolyline.FromPoint.TouchesPoint(ppMn))
            {
                return;
            }

            double distance = 0;
            int part = 0, segment = 0;
            bool offset = false;
            IPoint testPoint = new PointClass();
            if ((routePolyline as IHitTest).HitTest(ppM, 0, esriGeometryHitPartType.esriGeometryPartVertex,
                    testPoint, ref distance, ref part, ref segment, ref offset))
            {
                var cutOffRoute = routePolyline.Clone<IPolyline>() as ISegmentCollection;
                // The segments before the hit vertex are cut off and appended at the end, so the
                // closed loop keeps its shape but now starts at the min-M point.
                cutOffRoute.RemoveSegments(segment, cutOffRoute.SegmentCount - segment, false);
                cutOffRoute.SegmentsChanged();
                var routeClone = routePolyline.Clone<IPolyline>();
                (routeClone as ISegmentCollection).RemoveSegments(0, segment, false);
                (routeClone as ISegmentCollection).AddSegmentCollection(cutOffRoute);
                (routeClone as ISegmentCollection).SegmentsChanged();
                routePolyline = routeClone;
            }
        }

        public static bool AddIntermediatePointsForSelfclosingLoop(Lrs lrs, Network network, NetworkRoute networkRoute)
        {
            try
            {
                IPolyline polyline = networkRoute.Shape as IPolyline;
                if (polyline.IsNullOrEmpty() ||
                    polyline.FromPoint.M.IsNaNOrInfinity() || polyline.ToPoint.M.IsNaNOrInfinity())
                {
                    // True is returned when nothing is done, so a shape with no usable end
                    // measures does not count as a failure.
                    return true;
                }

                bool supports3d = polyline.Supports3D();
                IPoint point13, point23;
                double distance13, distance23, totalDistance;
                GetIntermediatePointsForSelfclosingLoop(polyline, supports3d, out point13, out point23,
                                                        out distance13, out distance23, out totalDistance);
                if (point13 == null || point23 == null || totalDistance == 0)
                {
                    return true;
                }

                var calibrationPointRepository = new CalibrationPointRepository(lrs, false);
                calibrationPointRepository.TemporalViewDate = networkRoute.FromDate;
                var existingCalibrationPointsOnRoute = calibrationPointRepository.GetMultipleByRouteId(network.NetworkId, networkRoute.RouteId, null, true, null, 100, false);
                if (existingCalibrationPointsOnRoute == null)
                {
                    existingCalibrationPointsOnRoute = new List<CalibrationPoint>();
                }
                var cp = new CalibrationPoint
                {
                    NetworkId = network.NetworkId,
                    RouteId = networkRoute.RouteId,
                    FromDate = networkRoute.FromDate,
                    ToDate = networkRoute.ToDate,
                    LRMMeasure = polyline.FromPoint.M + (distance13 / totalDistance) * (polyline.ToPoint.M - polyline.FromPoint.M),
                    Shape = point13
                };
                // A new point is not added where a calibration point already exists at the same
                // place on this route. Only up to 100 existing points are fetched.
                if (!existingCalibrationPointsOnRoute.Exists(existingCp => existingCp.Shape is IPoint && (existingCp.Shape as IPoint).TouchesPoint(point13)))
                {
                    calibrationPointRepository.Add(cp);
                }

                // The copy keeps the route, network and dates of the first point and changes only
                // the measure and shape.
                cp = new CalibrationPoint(cp)
                {
                    LRMMeasure = polyline.FromPoint.M + (distance23 / totalDistance) * (polyline.ToPoint.M - polyline.FromPoint.M),
                    Shape = point23
                };
                if (!existingCalibrationPointsOnRoute.Exists(existingCp => existingCp.Shape is IPoint && (existingCp.Shape as IPoint).TouchesPoint(point23)))
                {
                    calibrationPointRepository.Add(cp);
                }

                return true;
            }
            catch (Exception ex)
            {
                Logger.DebugException($"AddIntermediatePointsForSelfclosingLoop() failed: {ex.Message}", ex);
                return false;
            }
        }

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    }
}
