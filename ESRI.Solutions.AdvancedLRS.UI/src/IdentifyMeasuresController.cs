/*
 * Finds route measures at a map location for the measured polyline layers in the map.
 * IdentifyLocation takes FeatureLayerInfo entries, such as those built by GetRouteLayerList, and
 * gives each layer its own search envelope. Layers with both an LRS and a network go through
 * networkFeatureClassIdentify and MeasureIdentifier; the rest go through coreIdentify and a route
 * locator opened from a layer extension. Each path fills an IdentifyMeasureResult with one
 * NetworkMeasures per route hit, and only results holding measures are returned. LRS registrations
 * come from the extension's MxDocumentEventsHandler.LrsLayers, matched by layer instance and
 * entity type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Editor;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Location;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.UI.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.UI.Extension;

namespace ESRI.Solutions.AdvancedLRS.UI
{
    /// <summary>
    /// Needs Map set before either layer list is requested, because both enumerate Map.Layers.
    /// </summary>
    internal class IdentifyMeasuresController
    {
        /// <summary>
        /// Compared exactly, case included, with field alias names rather than field names, for
        /// layers not registered with an LRS.
        /// </summary>
        private const string NETWORK_NAME_FIELD_NAME = "NetworkName";
        /// <summary>
        /// Also compared with alias names; a match replaces the route id that the locator returned.
        /// </summary>
        private const string ROUTE_ID_FIELD_NAME = "RouteID";
        /// <summary>
        /// May be null; coreIdentify and GetRouteLayerList check it before use.
        /// </summary>
        private readonly IAdvancedLrsExtension _advancedLrsExtension;
        private readonly IApplication _application;

        public IMap Map { get; set; }                

        public IdentifyMeasuresController(IApplication application, IMap map)
        {
            Map = map;
            _application = application;
            // Resolved once here, so LRS registrations are always read through this instance.
            _advancedLrsExtension = application.GetAdvancedLrsExtension();
        }

        /// <summary>
        /// Identify a location using the core identify.
        /// If the layer is not registered as an LRS route layer, the network and route id
        /// are read from the fields of the returned feature.
        /// </summary>
        /// <param name="featureLayer"></param>
        /// <param name="geometryEnvelope"></param>
        /// <returns></returns>
        private IdentifyMeasureResult coreIdentify(IFeatureLayer featureLayer, IEnvelope geometryEnvelope, ReferenceOffsetIdentifyProperties referenceOffsetProperties)
        {
            // See if this layer has its LRS info set
            LrsFeatureLayer lrsLayer = null;
            if (_advancedLrsExtension != null)
            {
                // Matches by layer reference and the Route entity type, and the first match wins;
                // a layer registered only as a Network is treated as unregistered here.
                var index = _advancedLrsExtension.MxDocumentEventsHandler.LrsLayers.FindIndex(obj => obj.FeatureLayer == featureLayer && obj.EntityType == LrsEntityType.Route);
                if (index >= 0)
                    lrsLayer = _advancedLrsExtension.MxDocumentEventsHandler.LrsLayers[index];
            }

            // Every measure, minimum and maximum in the result is rounded to the editor's report
            // precision.
            var precision = (_application.GetEditor() as IEditProperties).ReportPrecision;
            var identifyMeasureResult = new IdentifyMeasureResult
            {
                FeatureLayer = featureLayer as IGeoFeatureLayer,
                LRS = lrsLayer != null ? lrsLayer.Lrs : new Lrs { LrsId = Guid.Empty }
            };

            // With no route locator, the empty result goes back, and IdentifyLocation drops it
            // because it has no measures.
            IRouteLocator2 coreLocator = GetCoreLocator(featureLayer);
            if (coreLocator == null)
                return identifyMeasureResult;

            // Perform identify against core, get route measures back
            IEnumRouteIdentifyResult enumRouteIdentifyResult = coreLocator.Identify(geometryEnvelope, GetQueryDefinition(featureLayer));
            if (enumRouteIdentifyResult == null)
                return identifyMeasureResult;

            enumRouteIdentifyResult.Reset();
            // No hits gives null, which IdentifyLocation handles the same way as an empty result.
            if (enumRouteIdentifyResult.Count == 0)
                return null;

            // Each Next call yields one route location and the feature it lies on; the loop runs
            // Count times after the Reset.
            for (int c = 0; c < enumRouteIdentifyResult.Count; c++)
            {
                IRouteLocation routeLocation;
                IFeature identifiedLocationFeature;
                enumRouteIdentifyResult.Next(out routeLocation, out identifiedLocationFeature);

                // Calculate min & max M
                double routeMinMeasure = double.NaN;
                double routeMaxMeasure = double.NaN;
                // The route's measure range stays NaN when no feature came back or its shape is
                // empty.
                if (identifiedLocationFeature != null && !identifiedLocationFeature.Shape.IsNullOrEmpty())
                {
                    // MMin and MMax give the lowest and highest M values along the route geometry.
                    var mSegmentation = identifiedLocationFeature.Shape as IMSegmentation3;
                    routeMinMeasure = mSegmentation.MMin;
                    routeMaxMeasure = mSegmentation.MMax;
                }

                // build return info
                var networkMeasures = new NetworkMeasures
                {
                    Network = null,
                    Measures = { ((IRouteMeasurePointLocation)routeLocation).Measure.Round(precision) },
                    RouteMinMeasure = routeMinMeasure.Round(precision),
                    RouteMaxMeasure = routeMaxMeasure.Round(precision),
                    RouteId = routeLocation.RouteID.ToString(),
                    RouteGeometry = identifiedLocationFeature.ShapeCopy as IPolyline
                };

                // Add to result set
                if (!identifyMeasureResult.Measures.Exists(obj => obj.RouteId == networkMeasures.RouteId &&
                    obj.RouteMinMeasure == networkMeasures.RouteMinMeasure &&
                    obj.RouteMaxMeasure == networkMeasures.RouteMaxMeasure &&
                    obj.Measures.Count == networkMeasures.Measures.Count &&
                    obj.Measures.Count > 0 && networkMeasures.Measures.Count > 0 && obj.Measures[0] == networkMeasures.Measures[0]))
                {
                    // Reached only when no stored entry matches on route id, rounded minimum,
                    // rounded maximum, measure count and first measure. For example, two hits on
                    // route 12 at measure 4.25 in the range 0–10 give a single entry. For
                    // registered layers, dates, route id and network come from the event table's
                    // configured field names.
                    if (lrsLayer != null)
                    {
                        // layer is registered with the LRS;
                        // grab Network, FromDate, ToDate, RouteId
                        networkMeasures.FromDate = identifiedLocationFeature.get_Value(identifiedLocationFeature.Fields.FieldIndex(lrsLayer.EventTable.FromDateFieldName)).ToNullableDateTime(); ;
                        networkMeasures.ToDate = identifiedLocationFeature.get_Value(identifiedLocationFeature.Fields.FieldIndex(lrsLayer.EventTable.ToDateFieldName)).ToNullableDateTime();
                        networkMeasures.RouteId = identifiedLocationFeature.get_Value(identifiedLocationFeature.Fields.FieldIndex(lrsLayer.EventTable.RouteIdFieldName)).ToNullableString();
                        networkMeasures.Network = lrsLayer.Network;
                    }
                    else
                    {
                        // read network name and route id from the feature's fields
                        for (int i = 0; i < identifiedLocationFeature.Fields.FieldCount; i++)
                        {
                            var aliasName = identifiedLocationFeature.Fields.get_Field(i).AliasName;
                            object val = identifiedLocationFeature.get_Value(i);
                            if (val == DBNull.Value || val == null)
                                continue;

                            if (aliasName.Equals(NETWORK_NAME_FIELD_NAME))
                                networkMeasures.Network = new Network { Name = val.ToString() };
                            if (aliasName.Equals(ROUTE_ID_FIELD_NAME))
                                networkMeasures.RouteId = val.ToString();
                        }
                    }

                    // Entries keep the order in which the locator returned the hits.
                    identifyMeasureResult.Measures.Add(networkMeasures);
                }
            }
                   
            return identifyMeasureResult;
        }

        /// <summary>
        /// Get the route locator for a (composite) feature layer
        /// </summary>
        /// <param name="featureLayer"></param>
        /// <returns></returns>
        private static IRouteLocator2 GetCoreLocator(IFeatureLayer featureLayer)
        {
            // Layers without layer extensions have no route locator.
            var layerExtensions = featureLayer as ILayerExtensions;
            if (layerExtensions == null) return null;

            for (int i = 0; i < layerExtensions.ExtensionCount; i++)
            {
                IRouteLayerExtension uiExtension = layerExtensions.get_Extension(i) as IRouteLayerExtension;
                // The first IRouteLayerExtension found wins; its route locator name is opened and
                // cast to IRouteLocator2.
                if (uiExtension != null)
                    return (uiExtension.get_RouteLocatorName(featureLayer) as IName).Open() as IRouteLocator2;

            }
            return null;
        }

        /// <summary>
        /// A layer selected for identify is not associated with an LRS, 
        /// manual decide which network needs to be identified
        /// </summary>
        /// <param name="featureLayerInfo"></param>
        /// <param name="geometryEnvelope"></param>
        /// <returns></returns>
        private IdentifyMeasureResult networkFeatureClassIdentify(FeatureLayerInfo featureLayerInfo, IEnvelope geometryEnvelope, ReferenceOffsetIdentifyProperties referenceOffsetProperties)
        {
            // Returns null when no network gives a result; otherwise one entry per route hit, each
            // followed by any reference offset entries for that hit.
            var identifyMeasureResult = new IdentifyMeasureResult()
            {
                FeatureLayer = featureLayerInfo.FeatureLayer,
                LRS = featureLayerInfo.Lrs
            };
            var precision = (_application.GetEditor() as IEditProperties).ReportPrecision;
            // Z values are tracked only when the LRS centerline feature class has Zs.
            bool trackZ = identifyMeasureResult.LRS.CenterlineFeatureClass.HasZs();
            var measureIdentifier = new MeasureIdentifier(identifyMeasureResult.LRS, precision, trackZ);

            Dictionary<Network, EnumRouteIdentifyResult2> results = new Dictionary<Network, EnumRouteIdentifyResult2>();
            // The network list is built with the same filter and order that IdentifyLocation uses
            // to build NetworkFeatureClassesExcludingCurrent, so when IdentifyLocation built that
            // list the two line up by position.
            if (featureLayerInfo.ViewAllNetworks)
            {
                var networkExcludingCurrent = new List<Network>();
                foreach (Network n in featureLayerInfo.Lrs.Networks)
                {
                    if (n.NetworkId != featureLayerInfo.Network.NetworkId)
                        networkExcludingCurrent.Add(n);
                }
                // The dictionary returned here replaces the empty one created above.
                results = measureIdentifier.Identify(networkExcludingCurrent, featureLayerInfo.NetworkFeatureClassesExcludingCurrent, geometryEnvelope, null);
            }                
            // The current network is always identified against the layer itself, whether or not
            // other networks are shown.
            EnumRouteIdentifyResult2 currNetworkResult = measureIdentifier.IdentifyLayer(featureLayerInfo.Network, featureLayerInfo.FeatureLayer, geometryEnvelope);
            // The current network is added last, under its own Network key.
            if(currNetworkResult != null)
                results.Add(featureLayerInfo.Network, currNetworkResult);

            if (results == null || results.Count == 0)
                return null;

            foreach (var network in results)
            {
                currNetworkResult = network.Value;
                if (currNetworkResult == null)
                    continue;

                // Reset comes before the loop, so reading always starts from the first location.
                currNetworkResult.Reset();
                for (int c = 0; c < currNetworkResult.Count; c++)
                {
                    IRouteLocation location;
                    IGeometry geometry;
                    currNetworkResult.Next(out location, out geometry);

                    // Locations of other types still produce an entry, but an empty
                    // NetworkMeasures with only the geometry set.
                    RouteMultiMeasurePointLocation networkMeasurePointLocation = location as RouteMultiMeasurePointLocation;
                    NetworkMeasures networkMeasures = new NetworkMeasures();
                    if (networkMeasurePointLocation != null)
                    {
                        // Only the route minimum and maximum are rounded here; the measures are
                        // used as MeasureIdentifier produced them.
                        networkMeasures = networkMeasurePointLocation.NetworkMeasure;
                        networkMeasures.RouteMinMeasure = networkMeasures.RouteMinMeasure.Round(precision);
                        networkMeasures.RouteMaxMeasure = networkMeasures.RouteMaxMeasure.Round(precision);
                    }
                    networkMeasures.RouteGeometry = geometry as IPolyline;
                    identifyMeasureResult.Measures.Add(networkMeasures);

                    // Offsets are looked up at the envelope centre. For example, X 100–110 and Y
                    // 50–60 give the point (105, 55).
                    var offsetMeasures = measureIdentifier.IdentifyReferenceOffsetMeasures(referenceOffsetProperties,
                                                                                           identifyMeasureResult.LRS,
                                                                                           networkMeasures,
                                                                                           new PointClass { X = (geometryEnvelope.XMax + geometryEnvelope.XMin) / 2, Y = (geometryEnvelope.YMax + geometryEnvelope.YMin) / 2 },
                                                                                           .001);
                    // Adding offsets right after their route keeps each offset entry next to the
                    // route it came from.
                    if (offsetMeasures != null)
                        identifyMeasureResult.Measures.AddRange(offsetMeasures);
                    

                }
                // Each network result is cleared once it has been read.
                currNetworkResult.Clear(false);
                currNetworkResult = null;
            }
           
           
            return identifyMeasureResult;

        }
        /// <summary>
        /// Get any query definition on the feature layer
        /// </summary>
        /// <param name="featureLayer"></param>
        /// <returns></returns>
        internal static string GetQueryDefinition(IFeatureLayer featureLayer)
        {
            // Any exception while reading the definition is swallowed, so the caller always gets a
            // string.
            try
            {
                var fLayerDef = featureLayer as IFeatureLayerDefinition;
                if (fLayerDef != null)
                    return fLayerDef.DefinitionExpression;
            }
            catch { }

            // Also returned when the layer does not implement IFeatureLayerDefinition.
            return string.Empty;
        }

        /// <summary>
        /// Lists point feature layers as candidate reference offset layers, including layers inside
        /// group layers, because the enumeration is recursive.
        /// </summary>
        internal List<IGeoFeatureLayer> GetReferenceOffsetLayerList()
        {
            var toReturn = new List<IGeoFeatureLayer>();
            // The UID filters the map's layer enumeration by type, and each layer is still checked
            // for IFeatureLayer below.
            UID uid = new UID { Value = "{E156D7E5-22AF-11D3-9F99-00C04F6BC78E}" };
            IEnumLayer enumLayer = Map.Layers[uid, true];
            ILayer currLayer;
            while ((currLayer = enumLayer.Next()) != null)
            {
                if (!(currLayer is IFeatureLayer))
                    continue;

                var fc = (currLayer as IFeatureLayer).FeatureClass;
                // Layers with no feature class, such as those with a broken data source, are
                // skipped.
                if (fc == null || fc.ShapeType != esriGeometryType.esriGeometryPoint)
                    continue;

                toReturn.Add(currLayer as IGeoFeatureLayer);
            }

            return toReturn;
        }

        /// <summary>
        /// Lists polyline layers whose shape field carries M values and that are not route event
        /// layers, with their LRS registration if any.
        /// </summary>
        internal List<FeatureLayerInfo> GetRouteLayerList()
        {
            List<FeatureLayerInfo> toReturn = new List<FeatureLayerInfo>();
            UID uid = new UID { Value = "{E156D7E5-22AF-11D3-9F99-00C04F6BC78E}" };
            IEnumLayer enumLayer = Map.Layers[uid, true];
            ILayer currLayer;
            while ((currLayer = enumLayer.Next()) != null)
            {
                if (!(currLayer is IFeatureLayer))
                    continue;
                var featureLayer = currLayer as IFeatureLayer;
                var fc = featureLayer.FeatureClass;
                // Route event sources are left out even if they are polylines with M, so only
                // route layers are identified.
                if (fc == null || fc is IRouteEventSource || fc.ShapeType != esriGeometryType.esriGeometryPolyline ||
                    !fc.Fields.get_Field(fc.FindField(fc.ShapeFieldName)).GeometryDef.HasM)
                    continue;

                Lrs lrs = null;
                Network network = null;
                // Lrs and Network stay null unless the layer is registered as a Network entity;
                // that null sends IdentifyLocation down the coreIdentify path.
                if (_advancedLrsExtension != null && _advancedLrsExtension.MxDocumentEventsHandler != null)
                {
                    var index = _advancedLrsExtension.MxDocumentEventsHandler.LrsLayers.FindIndex(obj => obj.FeatureLayer == featureLayer && obj.EntityType == LrsEntityType.Network);
                    if (index >= 0)
                    {
                        var lrsLayer = _advancedLrsExtension.MxDocumentEventsHandler.LrsLayers[index];
                        lrs = lrsLayer.Lrs;
                        network = lrsLayer.Network;
                    }
                }
                // ViewAllNetworks starts false, so by default only the layer's own network is
                // identified.
                var featureLayerInfo = new FeatureLayerInfo { FeatureLayer = currLayer as IGeoFeatureLayer, Lrs = lrs, Network = network, ViewAllNetworks = false, Name = currLayer.Name };
                toReturn.Add(featureLayerInfo);
            }

            return toReturn;
        }

        /// <summary>
        /// Returns one IdentifyMeasureResult per layer that produced measures, in the order of
        /// layerList.
        /// </summary>
        internal List<IdentifyMeasureResult> IdentifyLocation(List<FeatureLayerInfo> layerList, IGeometry geometry, double mapSearchTolerance, ReferenceOffsetIdentifyProperties referenceOffsetProperties = null)
        {
            List<IdentifyMeasureResult> identifyMeasureResults = new List<IdentifyMeasureResult>();
            if (layerList.IsEmpty())
                return identifyMeasureResults;

            foreach (var layer in layerList)
            {
                // An exception for one layer discards only that layer's result, and the loop goes
                // on with the next.
                try
                {
                    // expand search tolerance
                    IEnvelope identifyEnvelope = geometry.Clone().Envelope;
                    // The envelope comes from a clone of the input geometry. With a non-zero
                    // tolerance it grows by that distance on each side: a point at (500, 200) with
                    // tolerance 5 spans 495–505 by 195–205. It is then projected to each layer's
                    // own spatial reference.
                    if (mapSearchTolerance != 0)
                        identifyEnvelope.Expand(mapSearchTolerance, mapSearchTolerance, false);
                    // Project geometry envelope to match layer
                    identifyEnvelope.Project(((layer.FeatureLayer.FeatureClass as IGeoDataset).SpatialReference));

                    IdentifyMeasureResult temp;
                    // if in the new model, use new identify
                    if (layer.Network != null && layer.Lrs != null)
                    {
                        // The feature classes of the other networks are built only while the
                        // cached list is empty and are stored on the FeatureLayerInfo, so later
                        // identifies reuse them. They are opened at the same version as the
                        // layer's table.
                        if (layer.ViewAllNetworks && layer.NetworkFeatureClassesExcludingCurrent.IsEmpty())
                        {
                            layer.NetworkFeatureClassesExcludingCurrent = new List<IFeatureClass>();
                            var lrsVersion = (layer.FeatureLayer.FeatureClass as ITable).GetVersionName();
                            foreach (Network n in layer.Lrs.Networks)
                            {
                                if (n.NetworkId != layer.Network.NetworkId)
                                    layer.NetworkFeatureClassesExcludingCurrent.Add(DynamicFeatureClass.GetNetworkFeatureClass(layer.Lrs, n, lrsVersion));
                            }
                        }
                        temp = networkFeatureClassIdentify(layer, identifyEnvelope, referenceOffsetProperties);
                    }
                    else
                        temp = coreIdentify(layer.FeatureLayer, identifyEnvelope, referenceOffsetProperties);

                    // Null results and results with no measures are left out.
                    if (temp != null && temp.Measures != null && temp.Measures.Count > 0)
                        identifyMeasureResults.Add(temp);
                }
                catch
                {
                }
            }
            return identifyMeasureResults;
        }
    }

    #region member classes
    /// <summary>
    /// One per identified layer: the layer, its LRS and the measures found on it.
    /// </summary>
    internal class IdentifyMeasureResult
    {
        public IGeoFeatureLayer FeatureLayer { get; set; }
        public Lrs LRS { get; set; }
        public List<NetworkMeasures> Measures { get; set; }

        public IdentifyMeasureResult()
        {
            // Created here so callers can add entries without a null check.
            Measures = new List<NetworkMeasures>();
        }
    }
    /// <summary>
    /// Holds the identify dialog's visibility and its reference offset layer and properties;
    /// IsVisible starts false.
    /// </summary>
    internal class IdentifyDialogOptions
    {
        public bool IsVisible;
        public IdentifyDialogOptions()
        {
            IsVisible = false;
        }

        public IFeatureLayer OffsetFeatureLayer;
        public ReferenceOffsetIdentifyProperties ReferenceOffsetIdentifyProperties;
    }
    /// <summary>
    /// Carries a layer through identify; a non-null Lrs and Network together choose the network
    /// path in IdentifyLocation.
    /// </summary>
    internal class FeatureLayerInfo
    {
        public IGeoFeatureLayer FeatureLayer { get; set; }
        public bool ViewAllNetworks { get; set; }
        /// <summary>
        /// Filled on demand by IdentifyLocation and reused after that; it lines up by position with
        /// the LRS networks other than Network.
        /// </summary>
        public List<IFeatureClass> NetworkFeatureClassesExcludingCurrent { get; set; }
        public Lrs Lrs { get; set; }
        public Network Network { get; set; }
        public string Name { get; set; }  // layer display name
    }
    #endregion
}
