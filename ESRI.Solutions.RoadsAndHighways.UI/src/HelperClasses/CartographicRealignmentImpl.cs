/*
 * Pushes a geometry edit on one centerline out to every route that the centerline's sequence
 * records place in a network of the LRS. ApplyCartoRealignment finds those networks and routes and
 * picks a route feature class for each network. It then calls applyCartoRealignmentOnRoute per
 * route, which walks the route's time slices in temporal order. For each slice, getRouteShape
 * rebuilds the shape by unioning the route's centerlines as of a view date, lets a per-route
 * calibration point updater adjust points, and recalibrates measures from them. Calibration points
 * gathered in _modifiedCalibrationPoints finish on the edit listener's ignore list, and
 * cpUpdateMethod is passed by ref so one update choice can carry across routes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.RoadsAndHighways.UI.Extension;

namespace ESRI.Solutions.RoadsAndHighways.UI.HelperClasses
{
    /// <summary>
    /// Holds the tolerance and M/Z settings that the constructor derives once, and reuses them for
    /// every route processed by ApplyCartoRealignment.
    /// </summary>
    internal sealed class CartographicRealignmentImpl
    {
        private readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();
        private readonly Lrs _lrs;
        private readonly RoadsAndHighwaysExtension _rhExtension;
        private readonly HighwayDataManagementExtension _highwaysDataManagementExtension;
        /// <summary>
        /// Twice the XY tolerance of the centerline spatial reference, or twice a fallback radius
        /// when that tolerance is not valid; it stays 0 when there is no LRS or no spatial
        /// reference. Every calibration point updater receives it.
        /// </summary>
        private readonly double _searchTolerance;
        private readonly bool _isCalibrationPointFCMAware;
        private readonly bool _isCalibrationPointFCZAware;
        /// <summary>
        /// Read from the centerline feature class, not the calibration point feature class, and
        /// handed to each updater as the calibration point spatial reference.
        /// </summary>
        private readonly ISpatialReference _cpSpatialReference;
        /// <summary>
        /// Collects calibration points from the consolidation step and from getRouteShape's
        /// cpToRepresent output, for registration on the edit listener's ignore list at the end of
        /// ApplyCartoRealignment.
        /// </summary>
        private readonly List<CalibrationPoint> _modifiedCalibrationPoints;
        private readonly IApplication _application;
        /// <summary>
        /// Replaced by a new updater for each route; getRouteShape uses whichever updater is
        /// current, so it must be assigned before applyCartoRealignmentOnRoute runs.
        /// </summary>
        private CartographicRealignmentCalibrationPointImpl _cpUpdater;

        public CartographicRealignmentImpl(IApplication application,
            Lrs lrs, RoadsAndHighwaysExtension rhExtension,
            HighwayDataManagementExtension highwaysDataManagementExtension)
        {
            _lrs = lrs;
            _rhExtension = rhExtension;
            _highwaysDataManagementExtension = highwaysDataManagementExtension;
            // This default is kept when lrs is null or the centerline class has no spatial
            // reference.
            _searchTolerance = 0;
            _application = application;
            if (lrs != null)
            {
                _cpSpatialReference = (lrs.CenterlineFeatureClass as IGeoDataset).SpatialReference;
                if (_cpSpatialReference != null)
                {
                    ISpatialReferenceTolerance cpSpatialReferenceTolerance = _cpSpatialReference as ISpatialReferenceTolerance;
                    if (cpSpatialReferenceTolerance.XYToleranceValid == esriSRToleranceEnum.esriSRToleranceOK)
                    {
                        _searchTolerance = 2 * cpSpatialReferenceTolerance.XYTolerance;
                    }
                    else
                    {
                        double fx, fy, xy_units;
                        // A unit value of 0 is replaced by 1 to avoid dividing by zero; for
                        // example xy_units 1000 gives a radius of 0.01 and a search tolerance of
                        // 0.02.
                        _cpSpatialReference.GetFalseOriginAndUnits(out fx, out fy, out xy_units);
                        if (xy_units == 0)
                            xy_units = 1;

                        double defaultCpsmallSearchRadius = 10 / xy_units;
                        _searchTolerance = 2 * defaultCpsmallSearchRadius;
                    }
                }

                // The M and Z flags are forwarded to each updater, and the Z flag decides whether
                // getRouteShape copies point Z values or uses 0.
                _isCalibrationPointFCMAware = _lrs.CalibrationPointFeatureClass.HasMs();
                _isCalibrationPointFCZAware = _lrs.CalibrationPointFeatureClass.HasZs();
            }
            _modifiedCalibrationPoints = new List<CalibrationPoint>();
        }

        /// <summary>
        /// The two out lists are created first, so callers get empty lists rather than null on
        /// every early return. cpUpdateMethod may be overwritten by the updater's choice, which
        /// both later routes and the caller then reuse.
        /// </summary>
        public void ApplyCartoRealignment(Centerline centerlineModified, IGeometry originalCenterlineShape,
            ref Listeners.CartoRealignmentCalibrationPointUpdateMethod cpUpdateMethod, out List<CartoRealignRouteInfo> cartoRealignRouteInfos,
            out List<KeyValuePair<CalibrateRouteInfo, DateTime?>> calibrateRouteInfos)
        {
            cartoRealignRouteInfos = new List<CartoRealignRouteInfo>();
            calibrateRouteInfos = new List<KeyValuePair<CalibrateRouteInfo, DateTime?>>();

            if (_lrs == null || centerlineModified == null || !centerlineModified.RoadwayId.HasValue)
            {
                return;
            }

            // This repeats the null and HasValue checks and also rejects an empty Guid roadway id.
            if (centerlineModified == null || centerlineModified.RoadwayId.HasValue == false || centerlineModified.RoadwayId.Equals(Guid.Empty))
            {
                return;
            }

            CenterlineSequenceRepository csRepo = new CenterlineSequenceRepository(_lrs, false);
            var centerlineSeq = csRepo.GetMultipleByRoadwayId(centerlineModified.RoadwayId.Value, false, null, 100);
            // Sequence records without a network id are ignored, and each network id appears once.
            List<int> modifiedNetworkIds = centerlineSeq.Where(clSeq => clSeq.NetworkId.HasValue).Select(clSeq => clSeq.NetworkId.Value).Distinct().ToList();
            if (modifiedNetworkIds.IsEmpty())
            {
                return;
            }

            // Maps each network id to its List<string> of distinct route ids; network ids not
            // found in _lrs.Networks are skipped.
            Hashtable modifiedRoutesInNetworks = new Hashtable();
            HashSet<RouteIdentity> routesToLock = new HashSet<RouteIdentity>();
            foreach (var networkId in modifiedNetworkIds)
            {
                int networkIndex = _lrs.Networks.FindIndex(n => n.NetworkId == networkId);
                if (networkIndex >= 0)
                {
                    var modifiedRoutes = centerlineSeq.Where(p => p.NetworkId == networkId).Select(p => p.RouteId).Distinct().ToList();
                    modifiedRoutes.ForEach(routeId =>
                    {
                        routesToLock.Add(new RouteIdentity(networkId, routeId));
                    });
                    
                    if (modifiedRoutes.IsEmpty() == false)
                        { modifiedRoutesInNetworks.Add(networkId, modifiedRoutes); }

                    // All networks are checked in this first loop, so the exception is thrown
                    // before any route is edited.
                    if (_lrs.Networks[networkIndex].UpdateRouteLengthInCartoRealignment)
                    {
                        if (_highwaysDataManagementExtension.DoNotUpdateCPsInCartoRealign)
                            throw new Exception(Properties.Resources.UpdateGeometryLengthWithCartoRealignChecked);
                    }
                }
            }

            // Hashtable enumeration order is unspecified, so networks are processed in no
            // particular order.
            foreach (DictionaryEntry network in modifiedRoutesInNetworks)
            {
                var networkId = network.Key.ToInt();
                var modifiedRoutesInCurrentNetwork = network.Value as List<string>;
                var currNetwork = _lrs.Networks.Find(n => n.NetworkId == networkId);

                IFeatureClass networkFeatureClass;
                // A loaded route layer of the same workspace, LRS id and network is preferred,
                // with a non-null feature class; otherwise a feature class is obtained from
                // DynamicFeatureClass.
                var nFcIndex = _rhExtension.MxDocumentEventsHandler.LrsLayers.FindIndex(
                    delegate (AdvancedLRS.UI.Extension.LrsFeatureLayer lrsLayer) 
                    {
                        return (lrsLayer.EntityType == LrsEntityType.Route
                        && lrsLayer.Lrs.FeatureWorkspace == _lrs.FeatureWorkspace
                        && lrsLayer.Lrs.LrsId == _lrs.LrsId
                        && lrsLayer.Network.NetworkId == networkId
                        && lrsLayer.FeatureLayer != null
                        && lrsLayer.FeatureLayer.FeatureClass != null);
                    });
                if (nFcIndex >= 0)
                {
                    networkFeatureClass = _rhExtension.MxDocumentEventsHandler.LrsLayers[nFcIndex].FeatureLayer.FeatureClass;
                }
                else
                {
                    networkFeatureClass = DynamicFeatureClass.GetNetworkFeatureClass(_lrs, currNetwork, null);
                }

                foreach (string routeId in modifiedRoutesInCurrentNetwork)
                {
                    // Each route gets a fresh updater seeded with the current cpUpdateMethod,
                    // which an earlier route may already have replaced.
                    _cpUpdater = new CartographicRealignmentCalibrationPointImpl(_application, _lrs,
                        _searchTolerance, _isCalibrationPointFCMAware, _isCalibrationPointFCZAware,
                        _cpSpatialReference, _highwaysDataManagementExtension.DoNotUpdateCPsInCartoRealign);
                    
                    _cpUpdater.CalibrationPointUpdateMethod = cpUpdateMethod;

                    List<CalibrationPoint> newlyCreatedCPs;
                    applyCartoRealignmentOnRoute(centerlineModified, originalCenterlineShape, networkFeatureClass,
                        currNetwork, routeId, calibrateRouteInfos, out newlyCreatedCPs);
                    List<CalibrationPoint> unhandledCps;
                    // Newly created points that consolidation leaves unhandled join the ignore
                    // list.
                    _cpUpdater.ConsolidateNewlyCreatedCPs(newlyCreatedCPs, out unhandledCps);
                    if (unhandledCps.IsEmpty() == false)
                    {
                        _modifiedCalibrationPoints.AddRange(unhandledCps);
                    }

                    // Only the endpoints of the edited centerline are recorded, so every route of
                    // this edit gets the same realigned portion.
                    IPolyline centerlineModifiedShape = centerlineModified.Shape as IPolyline;
                    ModifiedPortion modPortion = new ModifiedPortion()
                    {
                        FromX = centerlineModifiedShape.FromPoint.X,
                        FromY = centerlineModifiedShape.FromPoint.Y,
                        ToX = centerlineModifiedShape.ToPoint.X,
                        ToY = centerlineModifiedShape.ToPoint.Y
                    };

                    var cartoRealignRouteInfo = new CartoRealignRouteInfo()
                    {
                        LrsId = _lrs.LrsId,
                        NetworkId = currNetwork.NetworkId,
                        RouteId = routeId,
                        ModifiedRoadwayIds  = new List<Guid>() { centerlineModified.RoadwayId.Value },
                        RealignedPortions = new List<ModifiedPortion>() { modPortion },
                        OperationTime = DateTime.Today
                    };
                    cartoRealignRouteInfos.Add(cartoRealignRouteInfo);
                    // Copying the updater's method back lets the next route's updater and the
                    // caller start from the choice just made.
                    if (_cpUpdater.UseSameCalibrationPointUpdateMethodForAll)
                    {
                        cpUpdateMethod = _cpUpdater.CalibrationPointUpdateMethod;
                    }
                }
            }
            // Registration happens once, after all routes are stored. The feature class BrowseName
            // is used when present, else the configured calibration point class name.
            if (_modifiedCalibrationPoints.IsEmpty() == false)
            {
                var cpEditListener = _highwaysDataManagementExtension.CalibrationPointEditListener;
                var cpFCName = (_lrs.CalibrationPointFeatureClass as IDataset).BrowseName;
                if (string.IsNullOrEmpty(cpFCName))
                    cpFCName = _lrs.CalibrationPointFCName;
                cpEditListener.AddCalibrationPointToIgnoreList(cpFCName, _modifiedCalibrationPoints,
                    "Apply Cartographic Realignment Edits");
            }
        }

        /// <summary>
        /// Reads every feature of one route ordered by from and to date and skips zero-length
        /// slices. It sorts the rest by TemporalRange, re-fetches each by OID, then replaces and
        /// stores its shape. newlyCreatedCPs gathers the updater's new points across all slices.
        /// </summary>
        private void applyCartoRealignmentOnRoute(Centerline centerlineModified, IGeometry originalCenterlineShape,
            IFeatureClass networkFeatureClass, Network network, string routeId,
            List<KeyValuePair<CalibrateRouteInfo, DateTime?>> calibrateRouteInfos,
            out List<CalibrationPoint> newlyCreatedCPs)
        {
            using (ComReleaser comReleaser = new ComReleaser())
            {
                newlyCreatedCPs = new List<CalibrationPoint>();
                // The ComReleaser releases the query filter and cursor when the using block exits.
                IQueryFilter networkQueryFilter = new QueryFilterClass();
                comReleaser.ManageLifetime(networkQueryFilter);
                // Enquote quotes the route id only when the route id field is a string field.
                bool isStringType = networkFeatureClass.Fields.IsStringFieldType(network.PersistedFeatureClassRouteIdFieldName);
                networkQueryFilter.WhereClause = network.PersistedFeatureClassRouteIdFieldName + " = "
                    + routeId.Enquote(isStringType);
                networkQueryFilter.AddOrderByClause(networkFeatureClass, network.FromDateFieldName + "," + network.ToDateFieldName);
                IFeatureCursor fCursor = networkFeatureClass.Search(networkQueryFilter, false);
                comReleaser.ManageLifetime(fCursor);
                IFeature f;
                Dictionary<int, TemporalRange> rowWiseTemporalRange = new Dictionary<int, TemporalRange>();
                int fromDateIndex = networkFeatureClass.Fields.FieldIndex(network.FromDateFieldName);
                int toDateIndex = networkFeatureClass.Fields.FieldIndex(network.ToDateFieldName);
                while ((f = fCursor.NextFeature()) != null)
                {
                    DateTime? fromDate = f.get_Value(fromDateIndex).ToNullableDateTime();
                    DateTime? toDate = f.get_Value(toDateIndex).ToNullableDateTime();

                    // A slice whose from and to dates are equal covers no time, so it is neither
                    // ranged nor reshaped.
                    if (fromDate != null && toDate != null && fromDate == toDate)
                    {
                        continue;
                    }
                    else
                    {
                        // Open ends become DateTime.MinValue and DateTime.MaxValue, so a slice
                        // with no from date sorts as starting earliest.
                        rowWiseTemporalRange.Add(f.OID, new TemporalRange()
                        {
                            FromDate = fromDate ?? DateTime.MinValue,
                            ToDate = toDate ?? DateTime.MaxValue
                        });
                    }
                }

                // The sort relies on TemporalRange.CompareTo, and the sorted ranges are also
                // passed on so the updater sees every slice of the route.
                List<KeyValuePair<int, TemporalRange>> orderedTemporalRange = rowWiseTemporalRange.ToList();
                orderedTemporalRange.Sort(delegate (KeyValuePair<int, TemporalRange> firstPair,
                    KeyValuePair<int, TemporalRange> nextPair)
                {
                    return firstPair.Value.CompareTo(nextPair.Value);
                });

                List<TemporalRange> allTimeRanges = orderedTemporalRange.Select(lst => lst.Value).ToList();

                foreach (var keyValuePair in orderedTemporalRange)
                {
                    f = networkFeatureClass.GetFeature(keyValuePair.Key);
                    DateTime? fromDate = f.get_Value(fromDateIndex).ToNullableDateTime();
                    DateTime? toDate = f.get_Value(toDateIndex).ToNullableDateTime();
                    // The view date is the slice's from date. Without one it is the to date minus
                    // five seconds, for example a to date at midnight gives 23:59:55 of the
                    // previous day, still inside the slice. With neither date it is null.
                    DateTime? tvd = (fromDate == null && toDate == null) ? null
                        : new DateTime?(fromDate ?? toDate.Value.AddSeconds(-5));

                    IGeometry newRouteShape = null;
                    bool routeShapeBuilt = false;
                    try
                    {
                        // Uses the network's M tolerance unless it is NaN or infinite. Otherwise
                        // it uses 10 to the minus display precision, for example precision 3 gives
                        // 0.001, or 0 when the precision is not positive.
                        double networkMeasureTolerance = Double.NaN;
                        ISpatialReferenceTolerance zmSpatialReferenceTolerance =
                            (networkFeatureClass.GetSpatialReference() as ISpatialReferenceTolerance);
                        if (zmSpatialReferenceTolerance.MToleranceValid != esriSRToleranceEnum.esriSRToleranceIsNaN)
                            { networkMeasureTolerance = zmSpatialReferenceTolerance.MTolerance; }

                        if (networkMeasureTolerance.IsNaNOrInfinity())
                        {
                            networkMeasureTolerance = (network.MeasuresDisplayPrecision > 0) ? 
                                Math.Pow(10, -network.MeasuresDisplayPrecision) : 0;
                        }

                        List<CalibrationPoint> unhandledCps;
                        getRouteShape(network, centerlineModified, f.ShapeCopy as IPolyline, originalCenterlineShape as IPolyline,
                        routeId, tvd, fromDate, toDate, calibrateRouteInfos, allTimeRanges, networkMeasureTolerance,
                        out newRouteShape, out unhandledCps);
                        if (unhandledCps.IsEmpty() == false)
                        {
                            newlyCreatedCPs.AddRange(unhandledCps);
                        }
                        IPolyline newRouteShapePolyline = newRouteShape as IPolyline;
                        // A shape whose from M exceeds its to M is reversed so measures increase
                        // along the line; for example from 12 to 3 becomes from 3 to 12.
                        if (newRouteShapePolyline.IsNullOrEmpty() == false
                            && newRouteShapePolyline.FromPoint.M.IsNaNOrInfinity() == false
                            && newRouteShapePolyline.ToPoint.M.IsNaNOrInfinity() == false
                            && newRouteShapePolyline.FromPoint.M > newRouteShapePolyline.ToPoint.M)
                        {
                            newRouteShapePolyline.ReverseOrientation();
                        }
                        // Because this flag is set only after the shape is built, any earlier
                        // exception is rethrown. Only a failure while assigning the shape reaches
                        // the fallback: first retry without Ms, then store a null shape, logging
                        // each step.
                        routeShapeBuilt = true;
                        f.Shape = newRouteShape;
                    }
                    catch (Exception ex1)
                    {
                        if (!routeShapeBuilt)
                            throw;
                        try
                        {
                            (newRouteShape as IMAware).DropMs();
                            f.Shape = newRouteShape;
                            string msg2 = string.Format(Properties.Resources.ErrorSavingShapeDroppingMs, routeId);
                            _logger.ErrorException(msg2, ex1);
                        }
                        catch (Exception ex2)
                        {
                            f.Shape = null;
                            string msg2 = string.Format(Properties.Resources.ErrorSavingShapeShapeNull, routeId);
                            _logger.ErrorException(msg2, ex2);
                        }
                    }
                    // Store runs for every non-skipped slice, including ones whose shape is
                    // unchanged or was set to null.
                    f.Store();
                }
            }
        }

        /// <summary>
        /// Unions the route's centerlines at the view date. An empty union returns at once with
        /// null new points. A spatially equal union keeps the original shape and its measures
        /// without touching calibration points. Otherwise the updater adjusts points and the shape
        /// is recalibrated from them.
        /// </summary>
        private void getRouteShape(Network network, Centerline centerlineModified, IPolyline originalRouteShape, IPolyline originalCenterlineShape,
            string routeId, DateTime? tvd, DateTime? routeFromDate, DateTime? routeToDate,
            List<KeyValuePair<CalibrateRouteInfo, DateTime?>> calibrateRouteInfos,
            List<TemporalRange> allTimeRanges, double networkMeasureTolerance,
            out IGeometry newRouteShape, out List<CalibrationPoint> newlyAddedCPs)
        {
            newRouteShape = unionCenterlines(network, routeId, tvd, centerlineModified);
            if (newRouteShape.IsNullOrEmpty())
            {
                newlyAddedCPs = null;
                return;
            }

            // This is a spatial equality test through IRelationalOperator2, not reference
            // equality.
            if ((originalRouteShape as IRelationalOperator2).Equals(newRouteShape))
            {
                newRouteShape = originalRouteShape;
                newlyAddedCPs = null;
                return;
            }

            List<CalibrationPoint> updatedPoints;
            List<CalibrationPoint> cpToRepresent;
            _cpUpdater.UpdateCalibrationPoints(network, routeId, centerlineModified,
                originalCenterlineShape as IPolyline, newRouteShape as IPolyline,
                originalRouteShape, tvd, routeFromDate, routeToDate, calibrateRouteInfos,
                allTimeRanges, networkMeasureTolerance, out updatedPoints, out newlyAddedCPs, out cpToRepresent);

            if (cpToRepresent.IsEmpty() == false)
            {
                _modifiedCalibrationPoints.AddRange(cpToRepresent);
            }

            // Only points with a non-NaN LRM measure and a non-empty shape become calibration
            // inputs; Z is copied only when the calibration point class is Z-aware.
            List<CalibrationPointLight> cpList = new List<CalibrationPointLight>();
            foreach (var cp in updatedPoints)
            {
                if (cp.LRMMeasure.HasValue)
                {
                    if (double.IsNaN(cp.LRMMeasure.Value) || cp.Shape.IsNullOrEmpty())
                    {
                        continue;
                    }

                    IPoint cpGeom = cp.Shape as IPoint;
                    CalibrationPointLight c = new CalibrationPointLight()
                    {
                        X = cpGeom.X,
                        Y = cpGeom.Y,
                        Z = _isCalibrationPointFCZAware ? cpGeom.Z : 0,
                        M = cp.LRMMeasure.Value
                    };
                    cpList.Add(c);
                }
            }

            RouteCalibrator rc = new RouteCalibrator(_lrs, -1);
            // The calibrated polyline returned here replaces the unioned shape and becomes the new
            // route shape.
            newRouteShape = rc.CalibrateRouteCustom(newRouteShape as IPolyline, cpList);
        }

        /// <summary>
        /// Loads the route's centerlines as of the view date and substitutes the edited
        /// centerline's shape for the record with the same roadway id. It then drops null or empty
        /// shapes and unions the rest in the centerline spatial reference. It returns null if the
        /// repository returns null.
        /// </summary>
        private IGeometry unionCenterlines(Network network, string routeId,
            DateTime? tvd, Centerline centerlineModified)
        {
            CenterlineRepository clRepo = new CenterlineRepository(_lrs, false);
            clRepo.TemporalViewDate = tvd;
            List<Centerline> centerlinesList = clRepo.GetMultipleByRouteId(network.NetworkId, routeId, null, null, 100);
            if (centerlinesList == null)
            {
                return null;
            }

            int index = centerlinesList.FindIndex(obj => (obj.RoadwayId == centerlineModified.RoadwayId));
            if (index >= 0)
            {
                centerlinesList[index].Shape = centerlineModified.Shape;
            }

            List<IPolyline> centerlineShapes = centerlinesList.Select(obj => obj.Shape as IPolyline).ToList();
            centerlineShapes.RemoveAll(obj => obj.IsNullOrEmpty());

            return RouteGeometry.UnionPolylinesFast(centerlineShapes, (_lrs.CenterlineFeatureClass as IGeoDataset).SpatialReference, true, true);
        }
    }
}
