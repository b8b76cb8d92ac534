/*
 * Turns route measures into geometry. It finds a route's polyline in a network feature class by
 * route ID and temporal view date, then asks that polyline for the points or the subcurve at the
 * given measures. The single-point methods call the point-collection methods and keep the first
 * non-empty point. The overloads without a feature class get one from the Lrs given at
 * construction. The gap method handles an end measure that maps to several points: it probes 10
 * meters inside the range and picks the candidate nearest that probe.
 */
using System;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using NLog;

namespace ESRI.Solutions.AdvancedLRS.Core
{
    /// <summary>
    /// Holds only the Lrs, and every query opens and releases its own cursor, so no query results
    /// stay on the instance between calls.
    /// </summary>
    public class MeasureSegmentation
    {
        private readonly Lrs _lrs;

        /// <summary>
        /// Hidden so that every instance gets an Lrs; even the overloads that take a feature class
        /// read _lrs.FeatureWorkspace for the date filter.
        /// </summary>
        private MeasureSegmentation()
        {
        }

        public MeasureSegmentation(Lrs lrs)
        {
            _lrs = lrs;
        }

        public IPoint QueryPointAtRouteMeasure(Network network, string routeId, double measure, DateTime? temporalViewDate, double lateralOffset = 0.0)
        {
            // A measure can occur at several places along a route, so the collection may hold more
            // than one point; the first non-empty one is returned.
            var points = QueryPointsAtRouteMeasure(network, routeId, measure, temporalViewDate, lateralOffset);

            if (points != null)
            {
                for (var i = 0; i < points.PointCount; i++)
                {
                    if (!points.Point[i].IsNullOrEmpty())
                    {
                        return points.Point[i];
                    }
                }
            }

            // Null both when no route feature matched and when every returned point was empty.
            return null;
        }

        public IPoint QueryPointAtRouteMeasure(Network network, IFeatureClass networkFeatureClass, string routeId, double measure, DateTime? tvd, double lateralOffset = 0.0)
        {
            var points = QueryPointsAtRouteMeasure(network, networkFeatureClass, routeId, measure, tvd, lateralOffset);

            if (points != null)
            {
                for (var i = 0; i < points.PointCount; i++)
                {
                    if (!points.Point[i].IsNullOrEmpty())
                    {
                        return points.Point[i];
                    }
                }
            }

            return null;
        }

        public IPointCollection QueryPointsAtRouteMeasure(Network network, string routeId, double measure, DateTime? temporalViewDate, double lateralOffset = 0.0)
        {
            // Resolves the network's route feature class from the Lrs and defers to the overload
            // that takes it.
            var routeFeatureClass = Utils.DynamicFeatureClass.GetNetworkFeatureClass(_lrs, network, null);

            return QueryPointsAtRouteMeasure(network, routeFeatureClass, routeId, measure, temporalViewDate, lateralOffset);
        }

        public IPointCollection QueryPointsAtRouteMeasure(Network network, IFeatureClass routeFeatureClass, string routeId, double measure, DateTime? tvd, double lateralOffset = 0.0)
        {
            // Whether the route ID field is a string decides how Enquote wraps the value; the ID
            // first passes through EscapeSingleQuotes so quotes inside it do not end the literal.
            var useAggressiveQuotesForRouteId = routeFeatureClass.Fields.IsStringFieldType(network.PersistedFeatureClassRouteIdFieldName);

            IQueryFilter queryFilter = new QueryFilterClass();
            queryFilter.WhereClause = network.PersistedFeatureClassRouteIdFieldName + " = " + Utils.ExtensionMethods.Enquote(Utils.ExtensionMethods.EscapeSingleQuotes(routeId), useAggressiveQuotesForRouteId);

            // The date filter gets the network's from and to date field names and the workspace's
            // DBMS type, and adds its condition to the same filter as the route ID clause.
            var dateImplementation = new TemporalViewDateImplementation(network.FromDateFieldName, network.ToDateFieldName, tvd, (_lrs.FeatureWorkspace as IWorkspace).GetDBMSType());
            dateImplementation.AddTemporalFilter(queryFilter, false);

            using (var comReleaser = new ComReleaser())
            {
                // The recycling cursor reuses one feature object on each NextFeature, so the shape
                // is used before advancing; ComReleaser frees the cursor on block exit, including
                // the early return.
                var costsEnum = routeFeatureClass.Search(queryFilter, true);
                comReleaser.ManageLifetime(costsEnum);

                IFeature feature;
                while ((feature = costsEnum.NextFeature()) != null)
                {
                    // Features with null or empty shapes are skipped; when several rows match,
                    // only the first usable one in cursor order is used.
                    var polyline = feature.Shape as IPolyline;
                    if (!polyline.IsNullOrEmpty())
                    {
                        // GetPointsAtM yields every location where the measure occurs, shifted
                        // sideways by lateralOffset.
                        return (polyline as IMSegmentation3).GetPointsAtM(measure, lateralOffset) as IPointCollection;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the end points of a measure range. If fromMeasure maps to several points, it
        /// keeps the one nearest a point 10 meters past it; otherwise it does the same at
        /// toMeasure, probing 10 meters before it.
        /// </summary>
        public bool QueryPointsAtGapRouteMeasure(Network network, IFeatureClass routeFeatureClass, string routeId, double fromMeasure, double toMeasure, DateTime? tvd, out IPoint fromPoint, out IPoint toPoint)
        {
            fromPoint = null;
            toPoint = null;
            try
            {
                // A reversed range or a missing feature class is rejected before any query runs.
                if (routeFeatureClass == null || (fromMeasure > toMeasure))
                {
                    return false;
                }

                double lateralOffset = 0;
                var frmPoints = QueryPointsAtRouteMeasure(network, routeFeatureClass, routeId, fromMeasure, tvd, lateralOffset);
                var toPoints = QueryPointsAtRouteMeasure(network, routeFeatureClass, routeId, toMeasure, tvd, lateralOffset);

                // Ten meters converted to network units, e.g. about 0.0062 when the network
                // measures in miles.
                var testDistance = 10.0;
                testDistance = Utils.ExtensionMethods.ConvertUnits(testDistance, esriUnits.esriMeters, (esriUnits)network.UnitsOfMeasure);

                IPointCollection pts;
                IPointCollection otherPoints;
                // A from measure with several candidates is resolved by probing just inside the
                // range; otherwise the to end is the one resolved.
                if (frmPoints.PointCount > 1)
                {
                    pts = QueryPointsAtRouteMeasure(network, routeFeatureClass, routeId, fromMeasure + testDistance, tvd, lateralOffset);
                    otherPoints = frmPoints;
                }
                else
                {
                    pts = QueryPointsAtRouteMeasure(network, routeFeatureClass, routeId, toMeasure - testDistance, tvd, lateralOffset);
                    otherPoints = toPoints;
                }

                // The probe must land on exactly one point, or it cannot tell the candidates
                // apart.
                if (pts == null || pts.PointCount != 1)
                {
                    return false;
                }

                var prox = pts.Point[0] as IProximityOperator;

                IPoint gapPoint = null;
                double? gapDist = null;

                // Keeps the candidate closest to the probe; on equal distances the earlier index
                // wins because only a strictly smaller distance replaces it.
                for (int ptIdx = 0; ptIdx < otherPoints.PointCount; ptIdx++)
                {
                    var point = otherPoints.Point[ptIdx];
                    var dist = prox.ReturnDistance(point);

                    if (gapDist == null || dist < gapDist)
                    {
                        gapDist = dist;
                        gapPoint = point;
                    }
                }

                // The resolved end takes the nearest candidate, and the other end takes the first
                // point of its own lookup.
                if (frmPoints.PointCount > 1)
                {
                    fromPoint = gapPoint;
                    toPoint = toPoints.Point[0];
                }
                else
                {
                    fromPoint = frmPoints.Point[0];
                    toPoint = gapPoint;
                }

                return true;
            }
            catch(Exception ex)
            {
                // Any exception is logged and reported as false instead of being rethrown.
                Logger.ErrorException("QueryPointsAtGapRouteMeasure() failed: " + ex.Message, ex);
                return false;
            }
        }

        public IPolyline GetSubcurveBetweenMs(Network network, string routeId, double fromMeasure, double toMeasure, DateTime? temporalViewDate, double lateralOffset = 0.0)
        {
            // Same resolution as for point queries, then defers to the overload that takes the
            // feature class.
            var routeFeatureClass = Utils.DynamicFeatureClass.GetNetworkFeatureClass(_lrs, network, null);
            return GetSubcurveBetweenMs(network, routeFeatureClass, routeId, fromMeasure, toMeasure, temporalViewDate, lateralOffset);
        }

        public IPolyline GetSubcurveBetweenMs(Network network, IFeatureClass networkFeatureClass, string routeId, double fromMeasure, double toMeasure, DateTime? tvd, double lateralOffset = 0.0)
        {
            // Builds the same route ID and temporal filter as the point query.
            var useAggressiveQuotesForRouteId = networkFeatureClass.Fields.IsStringFieldType(network.PersistedFeatureClassRouteIdFieldName);

            IQueryFilter queryFilter = new QueryFilterClass();
            queryFilter.WhereClause = network.PersistedFeatureClassRouteIdFieldName + " = " + Utils.ExtensionMethods.Enquote(Utils.ExtensionMethods.EscapeSingleQuotes(routeId), useAggressiveQuotesForRouteId);

            var dateImplementation = new TemporalViewDateImplementation(network.FromDateFieldName, network.ToDateFieldName, tvd, (_lrs.FeatureWorkspace as IWorkspace).GetDBMSType());
            dateImplementation.AddTemporalFilter(queryFilter, false);

            using (var comReleaser = new ComReleaser())
            {
                var costsEnum = networkFeatureClass.Search(queryFilter, true);
                comReleaser.ManageLifetime(costsEnum);

                IFeature feature;
                while ((feature = costsEnum.NextFeature()) != null)
                {
                    // Features are tried in cursor order, and the first one whose subcurve call
                    // returns non-null answers.
                    var isSegment = (feature.Shape as IPolyline).GetSubcurveBetweenMs(fromMeasure, toMeasure, lateralOffset);
                    if (isSegment != null)
                        return isSegment;
                }
            }

            // Null when no feature produced a subcurve.
            return null;
        }

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    }
}
