/*
 * Places point geometries on network routes and records their route measures on each translation
 * result. Locate collects the distinct target route ids, fetches those route features with an
 * IN-clause query, and hands each feature to queryRouteLocations. That method builds a
 * RouteMeasureLocationGroup for each result on the route, and loadLocationGroup snaps the result's
 * point to the route polyline to get one or more measures. A final pass marks groups with exactly
 * one location as successful and groups with several as ambiguous, then clears
 * RouteMeasureGeometry on every result. Query failures are logged as warnings and not rethrown.
 */
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.Transportation.DataValidation.UI.Controllers;
using ESRI.Solutions.Transportation.DataValidation.UI.Model;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using ExtensionMethods = ESRI.Solutions.AdvancedLRS.Core.Utils.ExtensionMethods;

namespace ESRI.Solutions.Transportation.DataValidation.UI.TempUtils
{
    internal class GeometryToMeasure
    {
        private static Logger _logger = LogManager.GetCurrentClassLogger();

        private NetworkLayerInfo _networkLayer;

        private IFeatureClass _networkFeatureClass;

        private double _tolerance;

        private ISpatialReference _outSR;

        private double _networkMTolerance;

        /// <summary>
        /// Stored squared so vertex distances can be compared without a square root.
        /// </summary>
        private double _networkXYToleranceSquared;

        public GeometryToMeasure(NetworkLayerInfo networkLayer, IFeatureClass networkFeatureClass, double tolerance, ISpatialReference outSR)
        {
            _networkLayer = networkLayer;
            _networkFeatureClass = networkFeatureClass;
            _tolerance = tolerance;
            _outSR = outSR;
            _networkMTolerance = networkFeatureClass.GetMTolerance();
            double networkXYTolerance = networkFeatureClass.GetXYTolerance();
            _networkXYToleranceSquared = networkXYTolerance * networkXYTolerance;
        }

        /// <summary>
        /// Fills in the results in place and returns nothing. An exception partway through leaves
        /// some results updated and others untouched.
        /// </summary>
        public void Locate(Dictionary<SourceRouteMeasure, MeasureTranslateResult> sourceRouteMeasureToMeasureTranslateResult)
        {
            List<string> targetRouteIds = sourceRouteMeasureToMeasureTranslateResult.Values
                .Select(result => result.TargetRouteId)
                .Distinct()
                .ToList();

            // An empty dictionary yields no route ids, so no query runs.
            if (targetRouteIds.Count > 0)
            {
                // Passed to BuildSqlInClause so the ids are formatted to match the route id field
                // type.
                bool isStringType = _networkFeatureClass.Fields.IsStringFieldType(_networkLayer.CompositeRouteIdFieldName);
                try
                {
                    // Query network feature class to find new locations
                    using (ComReleaser comReleaser = new ComReleaser())
                    {
                        IQueryFilter queryFilter = new QueryFilterClass();
                        comReleaser.ManageLifetime(queryFilter);

                        queryFilter.WhereClause = targetRouteIds.BuildSqlInClause(_networkLayer.CompositeRouteIdFieldName, isStringType);
                        queryRouteLocations(queryFilter, sourceRouteMeasureToMeasureTranslateResult);
                    }
                }
                catch (Exception ex)
                {
                    // The exception is swallowed, so callers see only the groups that were set
                    // before the failure.
                    _logger.WarnException("Unable to convert geometry to measure", ex);
                }
            }
        }

        /// <summary>
        /// Every path either sets an error code or adds locations. The geometry is used as a point,
        /// and its closest point on the feature's polyline gives the measure.
        /// </summary>
        private void loadLocationGroup(RouteMeasureLocationGroup locationGroup, IFeature feature, IGeometry geometry, string routeId)
        {
            IPolyline sourcePolyline = feature.Shape as IPolyline;
            // An empty route shape is reported as a missing route rather than a calibration
            // problem.
            if (sourcePolyline.IsNullOrEmpty())
            {
                locationGroup.LocatingError = LocatingError.SourceRouteIdNotFound;
            }
            else if (!sourcePolyline.IsMAware())
            {
                locationGroup.LocatingError = LocatingError.SourceRouteNotCalibrated;
            }
            else
            {
                // The snapped point carries an M interpolated along the route, which is checked
                // for NaN or infinity before use.
                IPoint position = sourcePolyline.QueryClosestPoint(geometry as IPoint);
                if (position.IsNullOrEmpty() || position.M.IsNaNOrInfinity())
                {
                    locationGroup.LocatingError = LocatingError.SourceRouteMeasureOutsideRouteExtent;
                }
                else
                {
                    // The measure is read before the Ms are dropped from the point below.
                    double measure = position.M;

                    // The output point geometry loses its M, so the measure survives only in each
                    // location's Measure field.
                    if (position is IMAware)
                    {
                        IMAware mAwarePosition = position as IMAware;
                        mAwarePosition.DropMs();
                        mAwarePosition.MAware = false;
                    }

                    IList<double> positionMeasures = new List<double>();

                    IPointCollection connectedPoints = (IPointCollection)sourcePolyline;
                    // One point object is reused for each vertex read, instead of allocating one
                    // per vertex.
                    IPoint connectedPoint = new PointClass();

                    // Collects the measures of every vertex within XY tolerance of the snapped
                    // point. Coincident vertices with different Ms, such as 10 and 25 at the same
                    // spot, produce two locations, which the final pass reports as ambiguous.
                    for (int index = 0, count = connectedPoints.PointCount; index < count; index++)
                    {
                        connectedPoints.QueryPoint(index, connectedPoint);

                        double connectedM = connectedPoint.M;
                        double xDistance = position.X - connectedPoint.X;
                        double yDistance = position.Y - connectedPoint.Y;

                        if (xDistance * xDistance + yDistance * yDistance <= _networkXYToleranceSquared &&
                            !connectedM.IsNaNOrInfinity())
                        {
                            // Measures within the network M tolerance of one already collected
                            // count as the same, so duplicates collapse.
                            if (!positionMeasures.Any(
                                meas =>
                                    GenericUtils.IsWithinTolerance(meas, connectedM, _networkMTolerance)))
                            {
                                positionMeasures.Add(connectedM);
                            }
                        }
                    }

                    // If no vertex lies within tolerance, the interpolated measure is the single
                    // location.
                    if (positionMeasures.IsEmpty())
                    {
                        positionMeasures.Add(measure);
                    }

                    // Projection waits until after the vertex distance checks, which need the
                    // point in the network's coordinates.
                    if (_outSR != null)
                    {
                        position.ProjectWithBestTransformation(_outSR);
                    }

                    // All locations made here share the same point object as Geometry.
                    foreach (double positionM in positionMeasures)
                    {
                        RouteMeasureLocation newLocation = new RouteMeasureLocation
                        {
                            RouteId = routeId,
                            Measure = positionM,
                            GeometryType = esriGeometryType.esriGeometryPoint,
                            Geometry = position
                        };

                        locationGroup.Locations.Add(newLocation);
                    }
                }
            }
        }

        /// <summary>
        /// Builds location groups for results whose target route id matches a fetched feature, then
        /// assigns final error codes to all results.
        /// </summary>
        private void queryRouteLocations(IQueryFilter queryFilter, Dictionary<SourceRouteMeasure, MeasureTranslateResult> sourceRouteMeasureToMeasureTranslateResult)
        {
            using (ComReleaser comReleaser = new ComReleaser())
            {
                // The cursor is recycling, so each feature is used only within its own loop pass.
                IFeatureCursor networkCursor = _networkFeatureClass.Search(queryFilter, true);
                comReleaser.ManageLifetime(networkCursor);

                int routeIdFieldIndex = _networkFeatureClass.Fields.FieldIndex(_networkLayer.CompositeRouteIdFieldName);

                IFeature networkFeature;
                while ((networkFeature = networkCursor.NextFeature()) != null)
                {
                    string routeId = networkFeature.Value[routeIdFieldIndex].ToNullableString();

                    // Several results can point to the same route, so every matching result is
                    // processed for this feature.
                    List<MeasureTranslateResult> measureTranslateResults = sourceRouteMeasureToMeasureTranslateResult.Values
                    .Where(result => result.TargetRouteId == routeId)
                    .ToList();
                    foreach (MeasureTranslateResult result in measureTranslateResults)
                    {
                        // Starts as a failed translation. A result whose geometry is null keeps
                        // this error with no locations. If several features share a route id, the
                        // last one replaces the group.
                        RouteMeasureLocationGroup locationGroup = new RouteMeasureLocationGroup();
                        locationGroup.LocatingError = LocatingError.MeasureTranslationFailed;
                        result.RouteMeasureLocationGroup = locationGroup;

                        IGeometry geometry = result.RouteMeasureGeometry.Geometry;
                        if (geometry != null)
                        {
                            // Projects the result geometry in place into the network's spatial
                            // reference so it can be compared with the route's coordinates.
                            geometry.ProjectWithBestTransformation(((IGeoDataset)_networkFeatureClass).SpatialReference);

                            loadLocationGroup(locationGroup, networkFeature, geometry, routeId);
                        }
                    }
                }
            }

            // Runs over every result, including those with no matching route feature; their group
            // stays null.
            foreach (MeasureTranslateResult result in sourceRouteMeasureToMeasureTranslateResult.Values)
            {
                RouteMeasureLocationGroup locationGroup = result.RouteMeasureLocationGroup;
                if (locationGroup != null)
                {
                    // A group with zero locations keeps the error set earlier.
                    if (locationGroup.Locations.Count == 1)
                    {
                        locationGroup.LocatingError = LocatingError.None;
                    }
                    else if (locationGroup.Locations.Count > 1)
                    {
                        locationGroup.LocatingError = LocatingError.AmbiguousMeasureTranslation;
                    }
                }

                // Cleared on every result, so the source geometry cannot be reused after this
                // call.
                result.RouteMeasureGeometry = null;
            }
        }
    }
}
