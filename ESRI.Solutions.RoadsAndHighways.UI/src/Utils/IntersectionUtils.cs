/*
 * Finds where a source geometry crosses the centerlines of a route and turns those crossings into
 * from/to points and measures. GetIntersectionPoints gathers point intersections against each
 * centerline of the route and drops duplicates. For two or more points it asks
 * OrderIntersectionPoints to pick the first and last along the route polyline fetched by
 * GetRoutePolyline. TranslateIntersectionPointsToMValues then converts the chosen points into M
 * values and swaps them so the lower measure comes first when both are known.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.RoadsAndHighways.Core;
using ESRI.Solutions.RoadsAndHighways.Core.Classes;
using ESRI.Solutions.RoadsAndHighways.Core.ExtensionMethods.ALRS;
using ESRI.Solutions.RoadsAndHighways.Core.ExtensionMethods.ArcGIS;
using ESRI.Solutions.RoadsAndHighways.Core.Helpers;

namespace ESRI.Solutions.RoadsAndHighways.UI.Utils
{
    public static class IntersectionUtils
    {
        /// <summary>
        /// Returns an empty IntersectionPoints when nothing crosses, or a single point placed as
        /// from or to. Otherwise it returns the first and last points along the route, or null when
        /// ordering yields no complete pair.
        /// </summary>
        public static IntersectionPoints GetIntersectionPoints(
            IHighwaysToolsShared ext, 
            SourceGeometry sg, 
            string routeId, 
            DateTime effDateTime)
        {
            // Intersecting in dimension 0 yields the crossing points as a point collection. Points
            // are appended per centerline, so a point shared by adjacent centerlines can appear
            // twice before the duplicate pass.
            ITopologicalOperator sgTopoOp = sg.GetShape() as ITopologicalOperator;
            List<IPoint> listOfPoints = new List<IPoint>();
            foreach (Centerline cl in ext.GetCenterlineSequenceRepository().ExtMethodGetCenterlineList(ext.Lrs, ext.Network.NetworkId, routeId))
            {
                IPointCollection intersection =
                    sgTopoOp.Intersect(cl.Shape, esriGeometryDimension.esriGeometry0Dimension) as IPointCollection;

                for (int pc = 0; pc < intersection.PointCount; pc++)
                {
                    listOfPoints.Add(intersection.Point[pc]);
                }
            }
            
            //Delete duplicate points
            for (int i = listOfPoints.Count - 1; i >= 1; i--)
            {
                // Walking i downward and comparing with earlier entries keeps the first
                // occurrence. For [A, B, A2] with A2 at A's location, i=2 matches j=0 and index 2
                // is removed. Removing at i never shifts indices still to be visited.
                for (int j = i - 1; j >= 0; j--)
                {
                    if (listOfPoints[i].IsEmptyOrEqualByLocation(listOfPoints[j]))
                    {
                        listOfPoints.RemoveAt(i);
                        break;
                    }
                }
            }

            if (listOfPoints.Count == 0)
            {
                return new IntersectionPoints();
            }
            else if (listOfPoints.Count == 1)
            {
                // A single crossing is the from point only if it sits at the source geometry's
                // from point; any other location is treated as the to point.
                if (sg.FromPointShpCopy().IsEqualByLocation(listOfPoints[0]))
                {
                    return new IntersectionPoints { AtFromPnt = listOfPoints[0] };
                }
                else
                {
                    return new IntersectionPoints { AtToPnt = listOfPoints[0] };
                }

            }
            else if(listOfPoints.Count == 2)
            {
                double frommArray;
                double tomArray;
                IPoint fromPtArray;
                IPoint toPtArray;
                // Two points are ordered along the route; if either end comes back null, control
                // falls through to the general ordering below.
                OrderIntersectionPoints(ext, routeId, effDateTime, listOfPoints, out frommArray, out tomArray, out fromPtArray,
                    out toPtArray);

                if (fromPtArray != null && toPtArray != null)
                {
                    return new IntersectionPoints
                    {
                        AtFromPnt = fromPtArray,
                        AtToPnt = toPtArray
                    };
                }
            }
           

            double frommGeneric;
            double tommGeneric;
            IPoint fromPtGen;
            IPoint toPtGen;
            // Handles three or more points. Only the first and last in route order are kept, so
            // intermediate crossings are dropped.
            OrderIntersectionPoints(ext, routeId, effDateTime, listOfPoints, out frommGeneric, out tommGeneric, out fromPtGen,
                out toPtGen);

            if (fromPtGen != null && toPtGen != null)
            {
                return new IntersectionPoints
                {
                    AtFromPnt = fromPtGen,
                    AtToPnt = toPtGen
                };
            }
            return null;

        }

        /// <summary>
        /// Ranks points by distance along the route polyline, breaking ties by measure, and outputs
        /// the first as from and the last as to. Outputs stay NaN/null when the list is empty, and
        /// the to side stays unset with a single point.
        /// </summary>
        private static void OrderIntersectionPoints(
            IHighwaysToolsShared ext, 
            string routeId, 
            DateTime effDateTime, 
            List<IPoint> listOfPoints, 
            out double intersectionFromM, 
            out double intersectionToM, 
            out IPoint fromPoint, 
            out IPoint toPoint)
        {
            IPolyline polyline = GetRoutePolyline(ext, routeId, effDateTime);

            List<MeasureAndPnt> listOfMeasureAndPnt = new List<MeasureAndPnt>();
            foreach (IPoint pnt in listOfPoints)
            {
                //Calculate M value of measurement point
                double mMeasValue = CpQueryHelper.GetMAtPoint(pnt, routeId, ext);
                //Calculate Distance Along Route of measurement point
                double dAlongRoute = CpQueryHelper.GetDistanceAlongRoute(pnt, polyline);

                MeasureAndPnt mPnt = new MeasureAndPnt
                {
                    MValue = mMeasValue,
                    Point = pnt,
                    Distance = dAlongRoute
                };
                listOfMeasureAndPnt.Add(mPnt);
            }
            //Order by distance along route, then by measure
            var mAndPnt = listOfMeasureAndPnt.OrderBy(x => x.Distance).ThenBy(x => x.MValue);

            intersectionFromM = Double.NaN;
            intersectionToM = Double.NaN;
            fromPoint = null;
            toPoint = null;

            var count = mAndPnt.Count();
            if (count > 0)
            {
                MeasureAndPnt firstMAndPnt = mAndPnt.First();
                intersectionFromM = firstMAndPnt.MValue;
                fromPoint = firstMAndPnt.Point;

                if (count > 1)
                {
                    MeasureAndPnt lastMAndPnt = mAndPnt.Last();
                    intersectionToM = lastMAndPnt.MValue;
                    toPoint = lastMAndPnt.Point;
                }
            }

        }

        /// <summary>
        /// Queries the persisted network feature class for the route, restricted by the temporal
        /// filter built from tvd. It returns a copy of the first non-empty shape, or null when none
        /// matches.
        /// </summary>
        public static IPolyline GetRoutePolyline(this IHighwaysToolsShared ext, string routeId, DateTime? tvd)
        {
            using (ComReleaser comReleaser = new ComReleaser())
            {
                // The route id is quoted only when the route id field is a string field, so
                // numeric ids stay unquoted in the where clause.
                bool isString = ext.PersistedNetworkFeatureClass.Fields.IsStringFieldType(ext.Network.PersistedFeatureClassRouteIdFieldName);
                string whereIsRouteId = ext.Network.PersistedFeatureClassRouteIdFieldName + " = " + routeId.Enquote(isString);

                IQueryFilter qf = new QueryFilterClass();
                comReleaser.ManageLifetime(qf);
                qf.WhereClause = whereIsRouteId;
                TemporalViewDateImplementation tvdi = new TemporalViewDateImplementation(ext.Network.FromDateFieldName, ext.Network.ToDateFieldName, tvd, (ext.Lrs.FeatureWorkspace as IWorkspace));
                tvdi.AddTemporalFilter(qf, false);

                // A recycling cursor reuses its feature object between calls, which is why the
                // returned shape is ShapeCopy rather than Shape. ComReleaser releases the cursor
                // and filter on leaving the using block, including on the early return.
                IFeatureCursor fCursor = ext.PersistedNetworkFeatureClass.Search(qf, true);
                comReleaser.ManageLifetime(fCursor);

                for (IFeature feature = fCursor.NextFeature(); feature != null; feature = fCursor.NextFeature())
                {
                    if (feature.Shape != null && !feature.Shape.IsEmpty)
                    {
                        //Get first polyline, all should be the same 
                        return feature.ShapeCopy as IPolyline;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Measures each present, non-empty point on the route and orders the pair. For a from M of
        /// 12 and a to M of 5, the outputs become from 5 and to 12, with the points swapped to
        /// match. A null input leaves every output NaN or null.
        /// </summary>
        public static void TranslateIntersectionPointsToMValues(
            IHighwaysToolsShared ext, 
            IntersectionPoints intersectionPointsOfClAndSg,
            string routeId,
            DateTime? temporalViewDate,
            out double intersectionFromM, 
            out double intersectionToM,
            out IPoint fromPoint, 
            out IPoint toPoint)
        {
            fromPoint = null;
            toPoint = null;
            intersectionFromM = Double.NaN;
            intersectionToM = Double.NaN;

            double frommArray = Double.NaN;
            double tommArray = Double.NaN;
            if (intersectionPointsOfClAndSg != null)
            {
                var point = intersectionPointsOfClAndSg.AtFromPnt;
                if (point != null && !point.IsEmpty)
                {
                    frommArray = CpQueryHelper.GetMAtPoint(point, routeId, ext);
                }
                point = intersectionPointsOfClAndSg.AtToPnt;
                if (point != null && !point.IsEmpty)
                {
                    tommArray = CpQueryHelper.GetMAtPoint(point, routeId, ext);
                }

               fromPoint = intersectionPointsOfClAndSg.AtFromPnt;
               toPoint = intersectionPointsOfClAndSg.AtToPnt;

                intersectionFromM = frommArray;
                intersectionToM = tommArray;
                // Double.CompareTo ranks NaN below every number, so a NaN from measure with a
                // valid to measure is not swapped. A NaN to measure is excluded by the first test.
                if (!double.IsNaN(tommArray) && frommArray.CompareTo(tommArray) > 0)
                {
                    intersectionFromM = tommArray;
                    intersectionToM = frommArray;

                    fromPoint = intersectionPointsOfClAndSg.AtToPnt;
                    toPoint = intersectionPointsOfClAndSg.AtFromPnt;
                }
            }
        }
    }
}
