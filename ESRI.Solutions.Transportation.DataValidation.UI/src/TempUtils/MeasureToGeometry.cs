/*
 * Turns route ids with measures into point or line geometries by reading matching route features
 * from a network feature class. Both Locate overloads query all distinct route ids at once, pass
 * each matching input through createAndValidateResult and then loadResults, and loadResults
 * appends one located RouteMeasureGeometry per feature. Because several features can share a route
 * id, results pile up in a list per input. A final pass picks the first error-free result, falling
 * back to the first result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.Transportation.DataValidation.UI.Controllers;
using ESRI.Solutions.Transportation.DataValidation.UI.Model;
using IPolyline = ESRI.ArcGIS.Geometry.IPolyline;

namespace ESRI.Solutions.Transportation.DataValidation.UI.TempUtils
{
    internal class MeasureToGeometry
    {
        #region Fields
        private NetworkLayerInfo _networkLayerInfo;
        /// <summary>
        /// Used only by the RouteMeasure overload of Locate to search the layer's selection; it may
        /// be null, and then the feature class itself is searched.
        /// </summary>
        private IFeatureLayer _networkLayer;
        private IFeatureClass _networkFeatureClass;
        /// <summary>
        /// Every located point or polyline is projected into this reference before it is stored.
        /// </summary>
        private ISpatialReference _outputSpatialReference;
        #endregion

        #region Constructor
        public MeasureToGeometry(NetworkLayerInfo networkLayerInfo, IFeatureClass networkFeatureClass, IFeatureLayer networkLayer, ISpatialReference outputSpatialReference)
        {
            _networkLayerInfo = networkLayerInfo;
            _networkFeatureClass = networkFeatureClass;
            _networkLayer = networkLayer;
            _outputSpatialReference = outputSpatialReference;
        }
        #endregion

        #region Method
        /// <summary>
        /// Fills each MeasureTranslateResult with a point geometry for its source route and
        /// measure. Afterwards RouteMeasureGeometry holds the chosen result and Results is null.
        /// Each key is validated on its own, so an invalid measure records an error without
        /// stopping the others.
        /// </summary>
        public void Locate(Dictionary<SourceRouteMeasure, MeasureTranslateResult> sourceRouteMeasureToMeasureTranslateResult)
        {
            var routeIds = sourceRouteMeasureToMeasureTranslateResult.Keys.Select(key => key.SourceRouteId)
                .Distinct()
                .ToList();

            // With no keys there is nothing to query, so the method returns before opening a
            // cursor or touching any result.
            if (routeIds.Count <= 0)
            {
                return;
            }

            // Tells the IN clause builder whether the route id field is a string field.
            var isStringType = _networkFeatureClass.Fields.IsStringFieldType(_networkLayerInfo.CompositeRouteIdFieldName);

            using (var comReleaser = new ComReleaser())
            {
                var queryFilter = new QueryFilterClass();
                comReleaser.ManageLifetime(queryFilter);

                // One query covers all distinct route ids. For example, routes A and B with three
                // measures between them give a single IN clause with two values.
                queryFilter.WhereClause = routeIds.BuildSqlInClause(_networkLayerInfo.CompositeRouteIdFieldName, isStringType);

                // The cursor is recycling, so the feature object is reused on each NextFeature
                // call. Everything needed from it is consumed inside the loop body before the
                // cursor advances.
                var featureCursor = _networkFeatureClass.Search(queryFilter, true);
                comReleaser.ManageLifetime(featureCursor);

                int fieldIndex = _networkFeatureClass.Fields.FindField(_networkLayerInfo.CompositeRouteIdFieldName);

                IFeature feature;
                while ((feature = featureCursor.NextFeature()) != null)
                {
                    var routeId = feature.Value[fieldIndex].ToNullableString();

                    // Each feature is matched against every key by a linear scan, so the cost
                    // grows with features times keys. A key whose route id matches several
                    // features collects one result per feature.
                    var associatedSourceRouteMeasures =
                        sourceRouteMeasureToMeasureTranslateResult.Keys.Where(key => key.SourceRouteId == routeId).ToList();

                    //
                    // Translate all the measures for this route-id
                    //
                    foreach (var sourceRouteMeasure in associatedSourceRouteMeasures)
                    {
                        var measureTranslateResult = sourceRouteMeasureToMeasureTranslateResult[sourceRouteMeasure];

                        var routeMeasureLocation = new RouteMeasureLocation()
                        {
                            RouteId = sourceRouteMeasure.SourceRouteId,
                            Measure = sourceRouteMeasure.SourceMeasure,
                        };

                        // The validation result is stored before locating. A key whose measure or
                        // route id is invalid therefore still ends with an error recorded, even
                        // though nothing is loaded for it.
                        var routeMeasureGeomOwner = createAndValidateResult(routeMeasureLocation);

                        measureTranslateResult.RouteMeasureGeometry = routeMeasureGeomOwner;

                        // Only valid inputs are located; the Results list is created on first use
                        // and kept on the result object.
                        if (routeMeasureGeomOwner.LocatingError == LocatingError.NoLocatingError)
                        {
                            var resultsForThisSourceRouteMeasure = measureTranslateResult.Results;

                            if (resultsForThisSourceRouteMeasure == null)
                            {
                                resultsForThisSourceRouteMeasure = new List<RouteMeasureGeometry>();
                                measureTranslateResult.Results = resultsForThisSourceRouteMeasure;
                            }

                            loadResults(resultsForThisSourceRouteMeasure, feature, routeMeasureGeomOwner.GeometryType, routeMeasureLocation);
                        }
                    }
                }
            }

            foreach (var measureTranslateResult in sourceRouteMeasureToMeasureTranslateResult.Values)
            {
                var results = measureTranslateResult.Results ?? new List<RouteMeasureGeometry>();

                // This reads Results.FirstOrDefault for every value, including keys whose route
                // was never found, so a null Results is treated as an empty list here.
                var bestResult = results.FirstOrDefault(
                    item => item != null && item.LocatingError == LocatingError.NoLocatingError);

                // Prefers the first result with no locating error, otherwise keeps the first
                // result with its error. When nothing was loaded, the existing
                // RouteMeasureGeometry is marked RouteIdNotFound, which also overwrites any
                // validation error stored for that key.
                if (bestResult != null)
                {
                    measureTranslateResult.RouteMeasureGeometry = bestResult;
                }
                else if (results.Count > 0)
                {
                    measureTranslateResult.RouteMeasureGeometry = results[0];
                }
                else
                {
                    measureTranslateResult.RouteMeasureGeometry.LocatingError = LocatingError.RouteIdNotFound;
                }

                results.Clear();

                measureTranslateResult.Results = null;
            }
        }

        /// <summary>
        /// Fills each list value with geometries located for a point (From equal to To) or a line
        /// range, then copies the chosen geometry onto the RouteMeasure key itself. Inputs that
        /// fail validation add nothing to their list.
        /// </summary>
        public void Locate(Dictionary<RouteMeasure, List<RouteMeasureGeometry>> routeMeasureToResults)
        {
            var routeIds = routeMeasureToResults.Keys.Select(key => key.RouteId).Distinct().ToList();

            var isStringType = _networkFeatureClass.Fields.IsStringFieldType(_networkLayerInfo.CompositeRouteIdFieldName);

            using (var comReleaser = new ComReleaser())
            {
                var queryFilter = new QueryFilterClass();
                comReleaser.ManageLifetime(queryFilter);

                queryFilter.WhereClause = routeIds.BuildSqlInClause(_networkLayerInfo.CompositeRouteIdFieldName, isStringType);

                var selectionSet = _networkLayer as IFeatureSelection;
                IFeatureCursor featureCursor;
                // When the layer has a selection, only selected features matching the route ids
                // are read, and the layer's own query filter is not added. Without a selection,
                // the layer info's where clause is ANDed onto the IN clause.
                if (selectionSet != null && selectionSet.SelectionSet.Count > 0)
                {
                    ICursor searchCursor;
                    selectionSet.SelectionSet.Search(queryFilter, true, out searchCursor);

                    featureCursor = searchCursor as IFeatureCursor;

                }
                else
                {
                    if (_networkLayerInfo.QueryFilter != null && _networkLayerInfo.QueryFilter.WhereClause.Trim().Length > 0)
                    {
                        queryFilter.WhereClause = queryFilter.WhereClause + " AND " + _networkLayerInfo.QueryFilter.WhereClause;
                    }

                    featureCursor = _networkFeatureClass.Search(queryFilter, true);
                }
                comReleaser.ManageLifetime(featureCursor);

                int fieldIndex = _networkFeatureClass.Fields.FindField(_networkLayerInfo.CompositeRouteIdFieldName);

                IFeature feature;
                while ((feature = featureCursor.NextFeature()) != null)
                {
                    var routeId = feature.Value[fieldIndex].ToNullableString();

                    var associated =
                        routeMeasureToResults.Keys.Where(key => key.RouteId == routeId).ToList();

                    //
                    // Translate all the measures for this route-id
                    //
                    foreach (var routeMeasure in associated)
                    {
                        RouteMeasureLocation routeMeasureLocation;
                        // Equal ends mean a point event. From 5 and To 5 locate a single point at
                        // M 5, while From 2 and To 8 locate the polyline between M 2 and M 8.
                        if (routeMeasure.From == routeMeasure.To)
                        {
                            routeMeasureLocation = new RouteMeasureLocation()
                            {
                                RouteId = routeMeasure.RouteId,
                                Measure = routeMeasure.From,
                            };
                        }
                        else
                        {
                            routeMeasureLocation = new RouteMeasureLocation()
                            {
                                RouteId = routeMeasure.RouteId,
                                FromMeasure = routeMeasure.From,
                                ToMeasure = routeMeasure.To,
                            };
                        }

                        var routeMeasureGeomOwner = createAndValidateResult(routeMeasureLocation);

                        // Invalid inputs are dropped here rather than recorded, so they never get
                        // an entry in their result list.
                        if (routeMeasureGeomOwner.LocatingError != LocatingError.NoLocatingError)
                        {
                            continue;
                        }

                        var results = routeMeasureToResults[routeMeasure];

                        // A null list value is replaced in the dictionary so later features with
                        // the same route id append to the same list. This write is possible
                        // because the key loop runs over a copied list.
                        if (results == null)
                        {
                            results = new List<RouteMeasureGeometry>();
                            routeMeasureToResults[routeMeasure] = results;
                        }

                        loadResults(results, feature, routeMeasureGeomOwner.GeometryType, routeMeasureLocation);
                    }
                }
            }

            foreach (var routeMeasure in routeMeasureToResults.Keys)
            {
                var results = routeMeasureToResults[routeMeasure];

                if (results == null)
                {
                    continue;
                }

                // The first error-free result wins; otherwise the first result's geometry is
                // taken, which is null when that result only carries an error.
                var bestResult = results.FirstOrDefault(
                    item => item != null && item.LocatingError == LocatingError.NoLocatingError);

                if (bestResult != null)
                {
                    routeMeasure.Geometry = bestResult.Geometry;
                }
                else if (results.Count > 0)
                {
                    routeMeasure.Geometry = results[0].Geometry;
                }
            }
        }

        /// <summary>
        /// Locates the point at the input's Measure on the route and projects it. Measure has a
        /// value here, because only inputs validated as points with no error reach this method.
        /// </summary>
        private RouteMeasureGeometry locatePoint(IPolyline routePolyline, RouteMeasureLocation inputLocation, ISpatialReference outputSpatialReference)
        {
            var locatedPoint = routePolyline.GetFirstPointAtM(inputLocation.Measure.Value, 0);
            if (locatedPoint.IsNullOrEmpty())
            {
                var geoRouteMeasureGeometry = new RouteMeasureGeometry()
                {
                    GeometryType = esriGeometryType.esriGeometryPoint,
                    RouteId = inputLocation.RouteId
                };

                // An empty result is explained by checking whether the route's M values are
                // simple; if they are, the failure is reported as ArcGisReportedNoErrors.
                if (!((IMAware)routePolyline).MSimple)
                {
                    geoRouteMeasureGeometry.LocatingError = LocatingError.PolylineIsNotMSimple;
                }
                else
                {
                    geoRouteMeasureGeometry.LocatingError = LocatingError.ArcGisReportedNoErrors;
                }

                return geoRouteMeasureGeometry;
            }

            locatedPoint.ProjectWithBestTransformation(outputSpatialReference);

            return new RouteMeasureGeometry()
            {
                LocatingError = LocatingError.NoLocatingError,
                GeometryType = esriGeometryType.esriGeometryPoint,
                RouteId = inputLocation.RouteId,
                Geometry = locatedPoint,
            };
        }

        /// <summary>
        /// Extracts the part of the route between FromMeasure and ToMeasure. The two detail codes
        /// the ArcObjects call returns are turned into a LocatingError by AnalyzeMRelation, and
        /// that error decides whether the subcurve is kept.
        /// </summary>
        private RouteMeasureGeometry locatePolyline(IPolyline routePolyline, RouteMeasureLocation inputLocation, ISpatialReference outputSpatialReference)
        {
            var geoRouteMeasureGeometry = new RouteMeasureGeometry()
            {
                RouteId = inputLocation.RouteId,
                GeometryType = esriGeometryType.esriGeometryPolyline
            };

            int fromDetails = 0;
            int toDetails = 0;
            var locatedPolyline =
                ((IMSegmentation2)routePolyline).GetSubcurveBetweenMsEx(inputLocation.FromMeasure.Value,
                    inputLocation.ToMeasure.Value, ref fromDetails, ref toDetails)
                    as IPolyline;

            LocatingError locError;
            bool ignoreResults;

            MeasureUtil.AnalyzeMRelation(fromDetails, toDetails, out locError, out ignoreResults);

            geoRouteMeasureGeometry.LocatingError = locError;

            // An empty subcurve overrides the analysed error with a verdict based on whether the
            // route's M values are simple.
            if (locatedPolyline.IsNullOrEmpty())
            {
                if (!((IMAware)routePolyline).MSimple)
                {
                    geoRouteMeasureGeometry.LocatingError = LocatingError.PolylineIsNotMSimple;
                }
                else
                {
                    geoRouteMeasureGeometry.LocatingError = LocatingError.ArcGisReportedNoErrors;
                }
            }
            else if (!ignoreResults)
            {
                if (locatedPolyline.IsNullOrEmpty() && locError == LocatingError.NoLocatingError)
                {
                    geoRouteMeasureGeometry.LocatingError = LocatingError.AdvancedLrsInvalidResponse;
                    return geoRouteMeasureGeometry;
                }

                // The shape is kept alongside any error from the analysis, so a result such as
                // OidToMeasureOutsideRoute can still carry geometry. When the analysis says to
                // ignore the shape, Geometry stays null.
                locatedPolyline.ProjectWithBestTransformation(outputSpatialReference);
                geoRouteMeasureGeometry.Geometry = locatedPolyline;
            }

            return geoRouteMeasureGeometry;
        }

        /// <summary>
        /// Appends exactly one RouteMeasureGeometry per call. A feature whose shape is missing,
        /// empty or not M-aware gets an error result; otherwise geometryType chooses between
        /// locatePoint and locatePolyline.
        /// </summary>
        private void loadResults(List<RouteMeasureGeometry> results, IFeature feature,
            esriGeometryType geometryType, RouteMeasureLocation routeLocation)
        {
            var routePolyline = feature.Shape as IPolyline;
            if (routePolyline.IsNullOrEmpty())
            {
                var routeMeasureGeometry = new RouteMeasureGeometry()
                {
                    LocatingError = LocatingError.OidWithNullOrEmptyGeometry,
                    GeometryType = geometryType,
                    RouteId = routeLocation.RouteId
                };

                results.Add(routeMeasureGeometry);
            }
            else if (!routePolyline.IsMAware())
            {
                var routeMeasureGeometry = new RouteMeasureGeometry()
                {
                    LocatingError = LocatingError.OidWithNonMawareGeometry,
                    GeometryType = geometryType,
                    RouteId = routeLocation.RouteId
                };

                results.Add(routeMeasureGeometry);
            }
            else
            {
                RouteMeasureGeometry routeMeasureGeometry;
                if (geometryType == esriGeometryType.esriGeometryPoint)
                {
                    routeMeasureGeometry = locatePoint(routePolyline, routeLocation, _outputSpatialReference);
                }
                else
                {
                    routeMeasureGeometry = locatePolyline(routePolyline, routeLocation, _outputSpatialReference);
                }

                results.Add(routeMeasureGeometry);
            }
        }

        /// <summary>
        /// Builds the starting result for an input and checks it. It becomes a point with no error
        /// when Measure is usable, and a polyline when only From and To are given. Later checks
        /// overwrite earlier ones, so an empty RouteId with a NaN Measure ends as InvalidMeasure,
        /// not InvalidRouteId.
        /// </summary>
        private RouteMeasureGeometry createAndValidateResult(RouteMeasureLocation routeLocation)
        {
            var routeMeasureGeometry = new RouteMeasureGeometry()
            {
                RouteId = routeLocation.RouteId,
                GeometryType = esriGeometryType.esriGeometryPoint,
                LocatingError = LocatingError.NoLocatingError
            };

            if (String.IsNullOrEmpty(routeLocation.RouteId))
            {
                routeMeasureGeometry.LocatingError = LocatingError.InvalidRouteId;
            }

            // If measure is not valid, see if it is a line event

            if (!routeLocation.Measure.HasValue
                && !routeLocation.FromMeasure.HasValue
                && !routeLocation.ToMeasure.HasValue)
            {
                // With no measure of any kind there is nothing to locate, so this returns at once
                // with the type still set to point.
                routeMeasureGeometry.LocatingError = LocatingError.InvalidMeasure;
                return routeMeasureGeometry;
            }
            else
            {
                if (routeLocation.Measure.HasValue && routeLocation.Measure.Value.IsNaNOrInfinity())
                {
                    routeMeasureGeometry.LocatingError = LocatingError.InvalidMeasure;
                }
            }

            // If measure is not valid, then make sure from/to are valid measures

            if (!routeLocation.Measure.HasValue)
            {
                // Without a Measure the input is treated as a line, and both ends must be present
                // and finite. For example, From 2 with no To gives InvalidMeasure.
                routeMeasureGeometry.GeometryType = esriGeometryType.esriGeometryPolyline;

                if (!routeLocation.FromMeasure.HasValue
                    || !routeLocation.ToMeasure.HasValue
                    || routeLocation.FromMeasure.Value.IsNaNOrInfinity()
                    || routeLocation.ToMeasure.Value.IsNaNOrInfinity())
                {
                    routeMeasureGeometry.LocatingError = LocatingError.InvalidMeasure;
                }
            }

            return routeMeasureGeometry;
        }
        #endregion
    }
}
