/*
 * Extension methods over a list of SourceGeometry pieces that pick the end points used to extend a
 * route, build an ordered point and measure list, choose realignment split points, total their
 * lengths, merge them into one polyline, and detect gaps and reversed pieces. Most decisions come
 * from ArcGISHelper.ComparePntToPolyline, which tests an end point of one piece against the route
 * or a neighbouring piece, so list order decides which pieces count as neighbours. OrderDirection
 * flips pieces in place, and GapCount runs it on a new list built from the originals. TotalLength
 * uses IsZAwareAndSimpleAndNonZero to choose between TotalLength2D and TotalLength3D.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.RoadsAndHighways.Core.Classes;
using ESRI.Solutions.RoadsAndHighways.Core.ExtensionMethods.ArcGIS;
using ESRI.Solutions.RoadsAndHighways.Core.Helpers;

namespace ESRI.Solutions.RoadsAndHighways.Core.ExtensionMethods.RoadsAndHighways
{
    /// <summary>
    /// Stateless helpers; the only state changed is each piece's internal geometry, flipped by
    /// OrderDirection.
    /// </summary>
    public static class SgListExtMethod
    {
        /// <summary>
        /// Picks fromPnt and toPnt for a route extension. With one piece, the route polyline and
        /// extendingAt set its orientation. With several pieces, it first tries the outer ends of
        /// the first and last pieces against the route. If none of those match, it falls back to
        /// each outer piece's nearest neighbour. Both outputs stay null when sgList is null, and
        /// also with one piece when no route polyline is found.
        /// </summary>
        public static void GetFromToPointForExtend(this List<SourceGeometry> sgList, IFeatureClass mres, Lrs lrs, Network network,
            string routeId, DateTime? tvd, ExtendingAt extendingAt,
            out IPoint fromPnt, out IPoint toPnt)
        {
            fromPnt = null;
            toPnt = null;
            if (sgList == null)
            {
                return;
            }
            
            // Looked up once and shared by both branches; a null result skips every route
            // comparison.
            var routePolyline = CoreRouteUtils.GetRoutePolyline(mres, lrs, network, routeId, tvd);
            // With one piece, the four branches below cover every combination of the two flags, so
            // both outputs are set whenever routePolyline is not null.
            if (sgList.Count == 1)
            {

                if (routePolyline != null)
                {
                var fromRouteFrom = ArcGISHelper.ComparePntToPolyline(sgList[0].FromPointShpCopy(), routePolyline);
                var toRouteFrom = ArcGISHelper.ComparePntToPolyline(sgList[0].ToPointShpCopy(), routePolyline);
                
                // Only the to end matches the route. By default the points keep digitized order,
                // so the matching end becomes toPnt; AtEnd swaps them so the matching end becomes
                // fromPnt. Example: piece A to B with B on the route, extending AtEnd, gives
                // fromPnt B and toPnt A.
                if (!fromRouteFrom && toRouteFrom)
                {
                    fromPnt = sgList[0].FromPointShpCopy();
                    toPnt = sgList[0].ToPointShpCopy();
                    if (extendingAt == ExtendingAt.AtEnd)
                    {
                        fromPnt = sgList[0].ToPointShpCopy();
                        toPnt = sgList[0].FromPointShpCopy();
                    }
                }

                // Only the from end matches, so the roles mirror the case above: the matching end
                // is toPnt unless extending AtEnd, when it becomes fromPnt.
                if (fromRouteFrom && !toRouteFrom)
                {
                    fromPnt = sgList[0].ToPointShpCopy();
                    toPnt = sgList[0].FromPointShpCopy();
                    if (extendingAt == ExtendingAt.AtEnd)
                    {
                        fromPnt = sgList[0].FromPointShpCopy();
                        toPnt = sgList[0].ToPointShpCopy();
                    }
                }

                // Neither end matches the route, so digitized order is kept whatever extendingAt
                // is.
                if (!fromRouteFrom && !toRouteFrom)
                {
                    fromPnt = sgList[0].FromPointShpCopy();
                    toPnt = sgList[0].ToPointShpCopy();
                }

                // Both ends match; this is handled the same way as a match on the from end only.
                if (fromRouteFrom && toRouteFrom)
                {
                    fromPnt = sgList[0].ToPointShpCopy();
                    toPnt = sgList[0].FromPointShpCopy();
                    if (extendingAt == ExtendingAt.AtEnd)
                    {
                        fromPnt = sgList[0].FromPointShpCopy();
                        toPnt = sgList[0].ToPointShpCopy();
                    }
                }
                }
            }
            else
            {
                // Returns as soon as one end of the first piece and one end of the last piece both
                // match the route. The first piece's from end is tried before its to end, and for
                // the last piece the from end is tried before the to end. Any other result falls
                // through to the neighbour checks below.
                if (routePolyline != null)
                {
                    if (ArcGISHelper.ComparePntToPolyline(sgList[0].FromPointShpCopy(), routePolyline))
                    {
                        if (ArcGISHelper.ComparePntToPolyline(sgList[sgList.Count - 1].FromPointShpCopy(), routePolyline))
                        {
                            fromPnt = sgList[0].FromPointShpCopy();
                            toPnt = sgList[sgList.Count - 1].FromPointShpCopy();
                            return;
                        }
                        if (ArcGISHelper.ComparePntToPolyline(sgList[sgList.Count - 1].ToPointShpCopy(), routePolyline))
                        {
                            fromPnt = sgList[0].FromPointShpCopy();
                            toPnt = sgList[sgList.Count - 1].ToPointShpCopy();
                            return;
                        }

                    }else if (ArcGISHelper.ComparePntToPolyline(sgList[0].ToPointShpCopy(), routePolyline))
                    {
                        if (ArcGISHelper.ComparePntToPolyline(sgList[sgList.Count - 1].FromPointShpCopy(), routePolyline))
                        {
                            fromPnt = sgList[0].ToPointShpCopy();
                            toPnt = sgList[sgList.Count - 1].FromPointShpCopy();
                            return;
                        }

                        if (ArcGISHelper.ComparePntToPolyline(sgList[sgList.Count - 1].ToPointShpCopy(), routePolyline))
                        {
                            fromPnt = sgList[0].ToPointShpCopy();
                            toPnt = sgList[sgList.Count - 1].ToPointShpCopy();
                            return;
                        }
                    }
                }

                // first loop through sg's in case the geometries are not in order to start with
                for (var i = 0; i < sgList.Count; i++)
                {
                    if (i == 0)
                    {
                        // The first piece's end that does not match the second piece is its free
                        // end and becomes fromPnt. If neither end matches (a gap), the from end is
                        // used. If both match, fromPnt stays null.
                        var fromFromPointMatch = ArcGISHelper.ComparePntToPolyline(sgList[0].FromPointShpCopy(), sgList[i + 1].GetShape());
                        var toFromPointMatch = ArcGISHelper.ComparePntToPolyline(sgList[0].ToPointShpCopy(), sgList[i + 1].GetShape());
                        if (!fromFromPointMatch & toFromPointMatch)
                        {
                            fromPnt = sgList[0].FromPointShpCopy();
                        }

                        if (fromFromPointMatch & !toFromPointMatch)
                        {
                            fromPnt = sgList[0].ToPointShpCopy();
                        }
                        if (!fromFromPointMatch & !toFromPointMatch)
                        {
                            fromPnt = sgList[0].FromPointShpCopy();
                        }
                    }
                    else if (i == sgList.Count - 1)
                    {

                        // Mirrors the first-piece logic against the second-to-last piece. The end
                        // that does not match becomes toPnt, the to end is used when neither
                        // matches, and toPnt stays null when both match.
                        var lastFromPointMatch = ArcGISHelper.ComparePntToPolyline(sgList[sgList.Count - 1].FromPointShpCopy(), sgList[i - 1].GetShape());
                        var lastToPointMatch = ArcGISHelper.ComparePntToPolyline(sgList[sgList.Count - 1].ToPointShpCopy(), sgList[i - 1].GetShape());
                        if (!lastFromPointMatch & lastToPointMatch)
                        {
                            toPnt = sgList[sgList.Count - 1].FromPointShpCopy();
                        }

                        if (lastFromPointMatch & !lastToPointMatch)
                        {
                            toPnt = sgList[sgList.Count - 1].ToPointShpCopy();
                        }
                        if (!lastFromPointMatch & !lastToPointMatch)
                        {
                            // Just one to use
                            toPnt = sgList[sgList.Count - 1].ToPointShpCopy();
                        }


                    }
                }
            }
        }

        /// <summary>
        /// Applies the single-piece rules of GetFromToPointForExtend to a route geometry supplied
        /// by the caller. Only sgList[0] is read, so the list must hold at least one piece.
        /// </summary>
        public static void GetFromToPointForSingleSg(this List<SourceGeometry> sgList, IGeometry routePolyline,
            ExtendingAt extendingAt,
            out IPoint fromPnt, out IPoint toPnt)
        {
            var fromRouteFrom = ArcGISHelper.ComparePntToPolyline(sgList[0].FromPointShpCopy(), routePolyline);
            var toRouteFrom = ArcGISHelper.ComparePntToPolyline(sgList[0].ToPointShpCopy(), routePolyline);
                // The four branches below cover every combination of the two flags, so both
                // outputs are always set on return.
                fromPnt = null;
                toPnt = null;
                if (!fromRouteFrom && toRouteFrom)
                {
                    fromPnt = sgList[0].FromPointShpCopy();
                    toPnt = sgList[0].ToPointShpCopy();
                    if (extendingAt == ExtendingAt.AtEnd)
                    {
                        fromPnt = sgList[0].ToPointShpCopy();
                        toPnt = sgList[0].FromPointShpCopy();
                    }
                }

                if (fromRouteFrom && !toRouteFrom)
                {
                    fromPnt = sgList[0].ToPointShpCopy();
                    toPnt = sgList[0].FromPointShpCopy();
                    if (extendingAt == ExtendingAt.AtEnd)
                    {
                        fromPnt = sgList[0].FromPointShpCopy();
                        toPnt = sgList[0].ToPointShpCopy();
                    }
                }

                if (!fromRouteFrom && !toRouteFrom)
                {
                    fromPnt = sgList[0].FromPointShpCopy();
                    toPnt = sgList[0].ToPointShpCopy();
                }

                if (fromRouteFrom && toRouteFrom)
                {
                    fromPnt = sgList[0].ToPointShpCopy();
                    toPnt = sgList[0].FromPointShpCopy();
                    if (extendingAt == ExtendingAt.AtEnd)
                    {
                        fromPnt = sgList[0].FromPointShpCopy();
                        toPnt = sgList[0].ToPointShpCopy();
                    }
                }
        }


        /// <summary>
        /// Builds the ordered list of points and measures for a new or extended route. The first
        /// outer end gets fromM and the last outer end gets toM. Each end that faces a gap gets an
        /// intermediate measure. mvaluesAlong[k] is the measure at the junction after piece k, so
        /// piece i's from end takes mvaluesAlong[i-1] and its to end takes mvaluesAlong[i]; at
        /// least Count-1 values are needed.
        /// </summary>
        public static List<PntMeasure> CreateOrderListNewAndExtend(this List<SourceGeometry> sgList, double fromM,
            double toM, List<double> mvaluesAlong)
        {
            var pntMeasList = new List<PntMeasure>();

            // A single piece yields exactly two points in digitized order, and mvaluesAlong is not
            // read.
            if (sgList.Count == 1)
            {
                pntMeasList.Add(new PntMeasure { Pnt = sgList[0].FromPointShpCopy(), MeasureValue = fromM});
                pntMeasList.Add(new PntMeasure { Pnt = sgList[0].ToPointShpCopy(), MeasureValue = toM });
                return pntMeasList;
            }

            // Detects a closed ring. With more than two pieces, the first piece must match the
            // last piece's shape at either end. With exactly two pieces, both must share both end
            // points, in the same or in reversed order.
            var loop = false;
            if (sgList.Count > 2)
            {
                loop = ArcGISHelper.ComparePntToPolyline(sgList[0].FromPointShpCopy(), sgList[sgList.Count - 1].GetShape()) ||
                       ArcGISHelper.ComparePntToPolyline(sgList[0].ToPointShpCopy(), sgList[sgList.Count - 1].GetShape());
            }
            else if (sgList.Count == 2)
            {
                loop = (sgList[0].FromPointShpCopy().IsEqualByLocation(sgList[sgList.Count - 1].ToPointShpCopy()) 
                    && sgList[0].ToPointShpCopy().IsEqualByLocation(sgList[sgList.Count - 1].FromPointShpCopy()))
                    || (sgList[0].FromPointShpCopy().IsEqualByLocation(sgList[sgList.Count - 1].FromPointShpCopy()) 
                    && sgList[0].ToPointShpCopy().IsEqualByLocation(sgList[sgList.Count - 1].ToPointShpCopy()));
            }

            // first loop through sg's in case the geometries are not in order to start with
            for (var i = 0; i < sgList.Count; i++)
            {
                if (i == 0)
                {
                    var fromFromPointMatch = ArcGISHelper.ComparePntToPolyline(sgList[0].FromPointShpCopy(), sgList[i + 1].GetShape());
                    var toFromPointMatch = ArcGISHelper.ComparePntToPolyline(sgList[0].ToPointShpCopy(), sgList[i + 1].GetShape());


                    IPoint fromPoint = null;
                    if (!fromFromPointMatch & toFromPointMatch)
                    {
                        fromPoint = sgList[0].FromPointShpCopy();
                    }

                    if (fromFromPointMatch & !toFromPointMatch)
                    {
                        fromPoint = sgList[0].ToPointShpCopy();
                    }
                    if (!fromFromPointMatch & !toFromPointMatch)
                    {
                        fromPoint = sgList[0].FromPointShpCopy();
                    }
                    // Reached when both ends of the first piece match the second piece, as in a
                    // two-piece ring; the from end is then used.
                    if (fromPoint == null)
                    {
                        fromPoint = sgList[0].FromPointShpCopy();
                    }
                    pntMeasList.Add(new PntMeasure { Pnt = fromPoint, MeasureValue = fromM });

                    // A gap after the first piece also records the first piece's to end, at the
                    // measure of the first junction.
                    if (!fromFromPointMatch && !toFromPointMatch)
                    {
                        pntMeasList.Add(new PntMeasure { Pnt = sgList[0].ToPointShpCopy(), MeasureValue = mvaluesAlong[0] });
                    }
                }
                else if (i == sgList.Count - 1)
                {
                    var lastFromPointMatch = ArcGISHelper.ComparePntToPolyline(sgList[sgList.Count - 1].FromPointShpCopy(), sgList[i - 1].GetShape());
                    var lastToPointMatch = ArcGISHelper.ComparePntToPolyline(sgList[sgList.Count - 1].ToPointShpCopy(), sgList[i - 1].GetShape());

                    // In a ring the last piece meets the previous one at both ends, so its to end
                    // is treated as free and becomes the final point.
                    if (loop && lastFromPointMatch && lastToPointMatch)
                    {
                        lastToPointMatch = false;
                    }

                    IPoint lastToPoint = null;
                    if (!lastFromPointMatch & lastToPointMatch)
                    {
                        lastToPoint = sgList[sgList.Count - 1].FromPointShpCopy();
                    }

                    if (lastFromPointMatch & !lastToPointMatch)
                    {
                        lastToPoint = sgList[sgList.Count - 1].ToPointShpCopy();
                    }
                    if (!lastFromPointMatch & !lastToPointMatch)
                    {
                        lastToPoint = sgList[sgList.Count - 1].ToPointShpCopy();
                    }
                    if (lastToPoint == null)
                    {
                        lastToPoint = sgList[sgList.Count - 1].ToPointShpCopy();
                    }

                    // A gap before the last piece adds its from end at the measure of the last
                    // junction, before the final point, so the list stays in route order.
                    if (!lastFromPointMatch && !lastToPointMatch)
                    {
                        pntMeasList.Add(new PntMeasure { Pnt = sgList[sgList.Count - 1].FromPointShpCopy(), MeasureValue = mvaluesAlong[sgList.Count - 2] });
                    }

                    pntMeasList.Add(new PntMeasure { Pnt = lastToPoint, MeasureValue = toM });

                }
                else
                {
                    // A middle end counts as connected if it matches either neighbour. The free
                    // end is then added, at the measure of the junction it faces.
                    var middleFrom1FromPointMatch = ArcGISHelper.ComparePntToPolyline(sgList[i].FromPointShpCopy(), sgList[i - 1].GetShape());
                    var middleFrom2FromPointMatch = ArcGISHelper.ComparePntToPolyline(sgList[i].FromPointShpCopy(), sgList[i + 1].GetShape());

                    var middleTo1ToPointMatch = ArcGISHelper.ComparePntToPolyline(sgList[i].ToPointShpCopy(), sgList[i - 1].GetShape());
                    var middleTo2ToPointMatch = ArcGISHelper.ComparePntToPolyline(sgList[i].ToPointShpCopy(), sgList[i + 1].GetShape());

                    var fromBegPointMatch = middleFrom1FromPointMatch || middleFrom2FromPointMatch;
                    var toEndPointMatch = middleTo1ToPointMatch || middleTo2ToPointMatch;

                    // If both ends are connected, no point is added for this piece, because its
                    // neighbours already carry the route across it.
                    if (!fromBegPointMatch & toEndPointMatch)
                    {
                        var fromPoint = sgList[i].FromPointShpCopy();
                        var measureValue = mvaluesAlong[i - 1];
                        pntMeasList.Add(new PntMeasure { Pnt = fromPoint, MeasureValue = measureValue });
                    }

                    if (fromBegPointMatch & !toEndPointMatch)
                    {
                        var toPoint = sgList[i].ToPointShpCopy();
                        var measureValue = mvaluesAlong[i];
                        pntMeasList.Add(new PntMeasure { Pnt = toPoint, MeasureValue = measureValue });
                    }

                    if (!fromBegPointMatch && !toEndPointMatch)
                    {
                        var fromPoint = sgList[i].FromPointShpCopy();
                        var fromMeasureValue = mvaluesAlong[i - 1];
                        pntMeasList.Add(new PntMeasure { Pnt = fromPoint, MeasureValue = fromMeasureValue });

                        var toPoint = sgList[i].ToPointShpCopy();
                        var toMeasureValue = mvaluesAlong[i];
                        pntMeasList.Add(new PntMeasure { Pnt = toPoint, MeasureValue = toMeasureValue });
                    }
                }

            }
            return pntMeasList;
        }


        /// <summary>
        /// Returns a split point for realignment, or null. For a from measure it checks the outer
        /// end of the first piece; otherwise it checks the outer end of the last piece.
        /// euclideanDistance receives that end's distance to the split point even when null is
        /// returned, and stays 0 when the split point is null.
        /// </summary>
        public static PntMeasure CreateSplitPointRealign(this List<SourceGeometry> sgList, double measure, bool fromMeasure,
                ActivityDataObject activityData, SplitInfo splitInfo, double cpXyTol, out double euclideanDistance)
        {
            euclideanDistance = 0;
            if (fromMeasure)
            {
                var fromPoint = sgList.First().FromPointShpCopy();
                var toPoint = sgList.First().ToPointShpCopy();

                     // When the activity records the first piece meeting the route at its to end
                     // and not at its from end, the to end is used as the piece's outer end.
                     if (activityData.FirstSgIntersectsRoute && activityData.FirstSgIntersectsRoutePnt != null && 
                         !activityData.FirstSgIntersectsRoutePnt.IsEqualByCoordinates(fromPoint, cpXyTol) &&
                         activityData.FirstSgIntersectsRoutePnt.IsEqualByCoordinates(toPoint, cpXyTol))
                     {
                         fromPoint = sgList.First().ToPointShpCopy();
                    }

                if (splitInfo.SplitFromPt != null)
                {
                    euclideanDistance = fromPoint.GetEuclideanDistance(splitInfo.SplitFromPt);

                    // Distances under the tolerance are reported as 0. Example: with cpXyTol
                    // 0.001, a distance of 0.0004 becomes 0.
                    if (euclideanDistance < cpXyTol)
                    {
                        euclideanDistance = 0;
                    }

                    // A new point is returned only when splitting at the from point was requested
                    // and the split point does not equal the outer end within tolerance. It
                    // carries the caller's measure.
                    if (splitInfo.SplitAtFromPt && !fromPoint.IsEqualByCoordinates(splitInfo.SplitFromPt, cpXyTol))
                    {
                        return new PntMeasure
                            {
                                Pnt = splitInfo.SplitFromPt,
                                MeasureValue = measure
                            };
                    }
                }
            }
            else
            {
                var fromPoint = sgList.Last().FromPointShpCopy();
                var toPoint = sgList.Last().ToPointShpCopy();

                    // Mirrors the from case for the last piece: if the route meets it at its from
                    // end only, that end is used as the outer end.
                    if (activityData.LastSgIntersectsRoute && activityData.LastSgIntersectsRoutePnt != null &&
                        !activityData.LastSgIntersectsRoutePnt.IsEqualByCoordinates(toPoint, cpXyTol) &&
                        activityData.LastSgIntersectsRoutePnt.IsEqualByCoordinates(fromPoint, cpXyTol))
                    {
                        toPoint = sgList.Last().FromPointShpCopy();
                    }

                if (splitInfo.SplitToPt != null)
                {
                    euclideanDistance = toPoint.GetEuclideanDistance(splitInfo.SplitToPt);

                    if (euclideanDistance < cpXyTol)
                    {
                        euclideanDistance = 0;
                    }

                    if (splitInfo.SplitAtToPt && !toPoint.IsEqualByCoordinates(splitInfo.SplitToPt, cpXyTol))
                    {
                        return new PntMeasure
                        {                          
                            Pnt = splitInfo.SplitToPt,
                            MeasureValue = measure
                        };
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns NaN and Unk for a null or empty list. It returns the 3D length only when every
        /// piece's original geometry passes the Z check. Otherwise it returns the planar length,
        /// tagged with the reason the 3D check failed; any Unk reason is reported as TwoD.
        /// </summary>
        public static double TotalLength(this List<SourceGeometry> sgList, out ShapeLengthType shapeLengthType)
        {
            shapeLengthType = ShapeLengthType.Unk;

            if (sgList != null && sgList.Count > 0)
            {
                double totalLength;
                ShapeLengthType result;
                if (IsZAwareAndSimpleAndNonZero(sgList, out result))
                {
                    totalLength = TotalLength3D(sgList);
                    shapeLengthType = ShapeLengthType.ThreeD;
                }
                else
                {
                    totalLength = TotalLength2D(sgList);
                    shapeLengthType = result == ShapeLengthType.Unk ? ShapeLengthType.TwoD : result;
                }

                return totalLength;
            }

            return double.NaN;
        }

        /// <summary>
        /// Sums the planar lengths of the current shapes. A shape that is null, not an IPolyline,
        /// or empty adds nothing.
        /// </summary>
        private static double TotalLength2D(this List<SourceGeometry> sgList)
        {
            if (sgList != null && sgList.Count > 0)
            {
                double pLength = 0;
                foreach (var sg in sgList)
                {
                    var currPath = sg.GetShape() as IPolyline;
                    if (currPath != null && !currPath.IsEmpty)
                    {
                        pLength += currPath.Length;
                    }
                }

                return pLength;
            }

            return double.NaN;
        }

        /// <summary>
        /// Sums the original shapes, not the current ones. It uses Length3D where the shape
        /// implements ICurve3D, and the 2D length otherwise. Example: pieces of 2D length 3 and 4
        /// that rise 4 and 3 add up to 5 + 5 = 10.
        /// </summary>
        private static double TotalLength3D(this List<SourceGeometry> sgList)
        {
            if (sgList != null && sgList.Count > 0)
            {
                double pLength = 0;
                foreach (var sg in sgList)
                {
                    var origShape = sg.GetOrigShape();
                    if (origShape != null)
                    {
                        double length = origShape.Length;
                        var iCurve3D = origShape as ICurve3D;
                        if (iCurve3D != null)
                        {
                            try
                            {
                                // If Length3D throws, the planar length already held in length is
                                // kept for that piece, and the sum continues.
                                length = iCurve3D.Length3D;
                            }
                            catch
                            {
                            }
                        }
                        pLength += length;
                    }
                    
                }
                
                return pLength;
            }

            return double.NaN;
        }

        /// <summary>
        /// Ranks the pieces' Z states by priority. Any TwoD wins, then any ThreeDWithNaN, then a
        /// list made entirely of ThreeDAllZeros. Only when none of these apply is the result
        /// ThreeD, returning true. Example: ThreeD and ThreeDAllZeros mixed gives ThreeD, because
        /// only an all-zero list is rejected.
        /// </summary>
        private static bool IsZAwareAndSimpleAndNonZero(this List<SourceGeometry> sgList, out ShapeLengthType result)
        {
            result = ShapeLengthType.Unk;
            if (sgList != null && sgList.Count > 0)
            {
                var origMzStates = sgList.Select(item => item.OrigGeometryZness).ToList();

                if (origMzStates.Contains(ShapeLengthType.TwoD))
                {
                    result = ShapeLengthType.TwoD;
                    return false;
                }

                if (origMzStates.Contains(ShapeLengthType.ThreeDWithNaN))
                {
                    result = ShapeLengthType.ThreeDWithNaN;
                    return false;
                }

                if (!origMzStates.Any(x => x != ShapeLengthType.ThreeDAllZeros))
                {
                    result = ShapeLengthType.ThreeDAllZeros;
                    return false;
                }

                result = ShapeLengthType.ThreeD;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Merges the pieces into one polyline with the feature class's M, Z and spatial reference.
        /// A single piece uses GetShapeCopyForRl directly. Several pieces become one path each in a
        /// multipart polyline. Returns null for a null or empty list, or a null single piece. Any
        /// exception is shown in a message box, and whatever geom held at that moment is returned.
        /// </summary>
        public static IPolyline GetSingleShp(this List<SourceGeometry> sgList, IFeatureClass fc)
        {
            IGeometry geom = null;
            try
            {
                if (sgList == null || sgList.Count <= 0)
                {
                    return null;
                }

                if (sgList.Count == 1)
                {
                    if (sgList[0] != null)
                    {
                        geom = sgList[0].GetShapeCopyForRl();
                        GeometryHelper.UpdateM_Z_SpRef(geom, fc);
                    }
                }
                else
                {
                    var polyLineColl = new PolylineClass() as IGeometryCollection;
                    var missing = Type.Missing;

                    foreach (var sg in sgList)
                    {
                        ISegmentCollection pPath = new PathClass();
                        var pSegmentCollection = sg.GetShape() as ISegmentCollection;

                        // Each segment is rebuilt as a straight line from its end points, so a
                        // curved segment becomes its chord.
                        for (int i = 0; i < pSegmentCollection.SegmentCount; i++)
                        {
                            ILine pLine = new LineClass();
                            pLine.PutCoords(pSegmentCollection.get_Segment(i).FromPoint, pSegmentCollection.get_Segment(i).ToPoint);
                            pPath.AddSegment(pLine, ref missing, ref missing);
                        }
                        // Each piece stays a separate part; touching ends are not joined into one
                        // path.
                        polyLineColl.AddGeometry(pPath as IGeometry, ref missing, ref missing);
                    }

                    GeometryHelper.UpdateM_Z_SpRef(polyLineColl as IPolyline, fc);
                    geom = polyLineColl as IGeometry;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
            return geom as IPolyline;
        }

        /// <summary>
        /// Checks only consecutive pairs in list order. There is a gap when neither end of a piece
        /// matches the next piece's shape. A null list or one with fewer than two pieces has no
        /// gaps.
        /// </summary>
        public static bool HasGaps(this List<SourceGeometry> sgList)
        {
            if (sgList != null)
            {
                for (int i = 0; i < sgList.Count - 1; i++)
                {
                    var frompointComp = ArcGISHelper.ComparePntToPolyline(sgList[i].FromPointShpCopy(), sgList[i + 1].GetShape());
                    var toPointComp = ArcGISHelper.ComparePntToPolyline(sgList[i].ToPointShpCopy(), sgList[i + 1].GetShape());

                    if (!frompointComp && !toPointComp)
                    {
                        return true;
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// Counts gaps between consecutive pieces in the given order. It then measures gap lengths
        /// on a new direction-ordered list, so totalGapLength sums only pairs that still fail to
        /// match after ordering. totalGapLength stays 0 when no gap is found.
        /// </summary>
        public static int GapCount(this List<SourceGeometry> sgList, out double totalGapLength)
        {
            totalGapLength = 0;
            var gapCount = 0;


            if (sgList != null)
            {
                for (int i = 0; i < sgList.Count - 1; i++)
                {
                    var frompointComp = ArcGISHelper.ComparePntToPolyline(sgList[i].FromPointShpCopy(), sgList[i + 1].GetShape());
                    var toPointComp = ArcGISHelper.ComparePntToPolyline(sgList[i].ToPointShpCopy(), sgList[i + 1].GetShape());

                    if (!frompointComp && !toPointComp)
                    {
                        gapCount++;
                    }
                }
            }

            if (gapCount > 0)
            {
                // OrderDirection flips pieces, so it runs on SourceGeometry objects newly built
                // from each item rather than on sgList itself.
                var orderedEvents = new List<SourceGeometry>();

                for (int i = 0; i < sgList.Count; i++)
                {
                    orderedEvents.Add(new SourceGeometry(sgList[i]));
                }

                orderedEvents.OrderDirection();
                for (int i = 0; i < orderedEvents.Count - 1; i++)
                {
                    var frompointComp = ArcGISHelper.ComparePntToPolyline(orderedEvents[i].FromPointShpCopy(), orderedEvents[i + 1].GetShape());
                    var toPointComp = ArcGISHelper.ComparePntToPolyline(orderedEvents[i].ToPointShpCopy(), orderedEvents[i + 1].GetShape());
                    if (!frompointComp && !toPointComp)
                    {
                        // The gap length is the shortest of the four end-to-end distances.
                        // Example: (0,0)-(10,0) followed by (13,4)-(20,4) gives min(13.6, 5, 20.4,
                        // 10.8) = 5.
                        var gapLength = orderedEvents[i].FromPointShpCopy().GetEuclideanDistance(orderedEvents[i + 1].FromPointShpCopy());
                        gapLength = Math.Min(gapLength, orderedEvents[i].ToPointShpCopy().GetEuclideanDistance(orderedEvents[i + 1].FromPointShpCopy()));
                        gapLength = Math.Min(gapLength, orderedEvents[i].FromPointShpCopy().GetEuclideanDistance(orderedEvents[i + 1].ToPointShpCopy()));
                        gapLength = Math.Min(gapLength, orderedEvents[i].ToPointShpCopy().GetEuclideanDistance(orderedEvents[i + 1].ToPointShpCopy()));
                        totalGapLength += gapLength;
                    }
                }
            }

            return gapCount;
        }

        /// <summary>
        /// Walks the list once, flipping pieces in place so each one runs toward the next. A piece
        /// is flipped when its from end matches the next piece. Failing that, any piece after the
        /// first is flipped when its to end matches the previous piece but not the next. Always
        /// returns false.
        /// </summary>
        public static bool OrderDirection(this List<SourceGeometry> sgList)
        {
            if (sgList != null)
            {
                for (int i = 0; i < sgList.Count; i++)
                {
                    bool frompointComp = false;
                    bool toPointComp = false;
                    // The last piece has no next neighbour, so both flags stay false, and only the
                    // previous-piece test can flip it.
                    if (i < sgList.Count - 1)
                    {
                        frompointComp = ArcGISHelper.ComparePntToPolyline(sgList[i].FromPointShpCopy(), sgList[i + 1].GetShape());
                        toPointComp = ArcGISHelper.ComparePntToPolyline(sgList[i].ToPointShpCopy(), sgList[i + 1].GetShape());
                    }
                    // Example: A (0,0)-(5,0) then B (10,0)-(5,0). A is left as is, then B's to end
                    // matches A, so B flips to (5,0)-(10,0).
                    if (frompointComp)
                    {
                        sgList[i].FlipInternalGeometry();
                    }
                    else
                    {
                        if (i > 0)
                        {
                            bool topointPrevComp = ArcGISHelper.ComparePntToPolyline(sgList[i].ToPointShpCopy(), sgList[i - 1].GetShape());
                            if (!toPointComp && topointPrevComp)
                            {
                                sgList[i].FlipInternalGeometry();
                            }

                        }

                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Compares every ordered pair of pieces, including each piece with itself, through the two
        /// end-point helpers. Returns true at the first pair where exactly one of the two
        /// comparisons holds. A null or empty list gives false, and the work grows with the square
        /// of the count.
        /// </summary>
        public static bool DirectionsOutOfOrder(this List<SourceGeometry> sgList)
        {
            bool outOfOrder = false;
            if (sgList != null)
            {
                for (int i = 0; i < sgList.Count; i++)
                {
                    for (int j = 0; j < sgList.Count; j++)
                    {
                        bool frompointComp = false;
                        bool toPointComp = false;

                        frompointComp = ArcGISHelper.CompareFromPntToPolylineFrom(sgList[i].FromPointShpCopy(), sgList[j].GetShape());
                        toPointComp = ArcGISHelper.CompareToPntToPolylineTo(sgList[i].ToPointShpCopy(), sgList[j].GetShape());
                        if (!(frompointComp && toPointComp))
                        {
                            if (frompointComp || toPointComp)
                            {
                                return true;
                            }
                        }
                    }
                } 
            }

            return outOfOrder;
        }
    }
}
