/*
 * Builds a catalog of network and event layers from one target network and a list of event feature
 * classes with LRS properties. Build adds the target network layer first, then for each entry
 * looks up the LRS definitions of its workspace through a cache local to the call. A polyline
 * feature class that matches an LRS network becomes an extra network layer, and a feature class
 * that matches its event table becomes an event layer. A failure on one entry is logged and
 * skipped. Once both lists are complete, each event layer is linked to the network layer with the
 * same LRS id and network id.
 */
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Location;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.Transportation.DataValidation.UI.Controllers;
using NLog;

namespace ESRI.Solutions.Transportation.DataValidation.UI.Model
{
	/// <summary>
	/// Map layer info.
	/// </summary>
	internal class MapInfo
	{
        /// <summary>
        /// NLog logger.
        /// </summary>
        private static Logger _logger = LogManager.GetCurrentClassLogger();

	    /// <summary>
	    /// Network layers in the order found: the target network first, then polyline feature
	    /// classes matched to an LRS network.
	    /// </summary>
	    public IList<NetworkLayerInfo> NetworkLayers { get; private set; }
        /// <summary>
        /// Event layers whose LayerId is the index of their entry in the list passed to Build, so
        /// ids skip values for entries that were skipped or failed.
        /// </summary>
        public IList<EventLayerInfo> EventLayers { get; private set; }

        public MapInfo()
        {
            NetworkLayers = new List<NetworkLayerInfo>();
            EventLayers = new List<EventLayerInfo>();
        }

        /// <summary>
        /// Find network layer for network.
        /// </summary>
        /// <param name="network">network</param>
        /// <returns>NetworkLayerInfo or null</returns>
        public NetworkLayerInfo FindNetworkLayer(Network network)
        {
            // Matches by object identity, not by network id, so a separately loaded copy of the
            // same network is not found.
            return NetworkLayers.FirstOrDefault(layer => ReferenceEquals(layer.Network, network));
        }

        /// <summary>
        /// Find event layer for event layer id.
        /// </summary>
        /// <param name="layerId">event layer id</param>
        /// <returns>EventLayerInfo or null</returns>
        public EventLayerInfo FindEventLayer(int layerId)
        {
            // Event layer ids come from the Build loop index, e.g. the third entry of the input
            // list gets id 2.
            return EventLayers.FirstOrDefault(layer => layer.LayerId == layerId);
        }

        /// <summary>
        /// Build and init an instance.
        /// </summary>
        /// <param name="eventFeatureClassLrsPropertiesList">Event feature classes with their LRS properties.</param>
        /// <param name="targetNetworkFC">The target network feature class.</param>
        /// <param name="targetNetworkLrs">The selected target LRS.</param>
        /// <param name="targetNetwork">The selected target network.</param>
        /// <param name="targetNetworkQf">The query filter for the target network.</param>
        /// <returns>MapInfo</returns>
        public static MapInfo Build(IList<EventFeatureClassLrsProperties> eventFeatureClassLrsPropertiesList,
            IFeatureClass targetNetworkFC, Lrs targetNetworkLrs, Network targetNetwork, IQueryFilter targetNetworkQf)
        {
            MapInfo info = new MapInfo();

            // Reads each workspace's LRS list only once per Build call, so entries sharing a
            // workspace get the same Lrs and Network objects, which the identity check in
            // FindNetworkLayer relies on.
            WorkspaceLrsCache workspaceCache = new WorkspaceLrsCache();

            // Check target network layer.

            NetworkLayerInfo targetNetworkLayerInfo = BuildNetworkLayerInfo(targetNetworkFC, targetNetworkLrs, targetNetwork, -1, targetNetworkQf);
            // The target network layer gets layer id -1 and, being added first, is the first
            // candidate when event layers are linked to a parent network.
            if (targetNetworkLayerInfo != null)
            {
                info.NetworkLayers.Add(targetNetworkLayerInfo);
            }

            for (int i = 0; i < eventFeatureClassLrsPropertiesList.Count; i++)
            {
                var eventFeatureClassLrsProperties = eventFeatureClassLrsPropertiesList[i];

                try
                {
                    IFeatureClass fc = eventFeatureClassLrsProperties.FeatureClass;
                    // An entry without a feature class is skipped without logging and its index
                    // goes unused.
                    if (fc == null)
                        continue;
                    IWorkspace workspace = fc.GetWorkspace();

                    // For a route event layer, use the workspace of the route feature class instead
                    if (fc is IRouteEventSource)
                    {
                        // For a route event source the LRS lookup follows the route feature
                        // class's workspace rather than the event data's own.
                        var eventSource = fc as IRouteEventSource;
                        var routeLocator = eventSource.RouteLocator;
                        workspace = routeLocator.RouteFeatureClass.GetWorkspace();
                    }

                    // Yields an empty list when the workspace is null or its LRS metadata cannot
                    // be read, and then no extra network layer is found.
                    IList<Lrs> lrsList = workspaceCache.Lookup(workspace);

                    // Check for network layer.

                    InspectMapLayer(eventFeatureClassLrsProperties, lrsList, info);

                    // Check for event layer.

                    EventLayerInfo eventLayerInfo = CheckAndBuildEventLayerInfo(i,
                        eventFeatureClassLrsProperties.FeatureClass,
                        eventFeatureClassLrsProperties.Lrs,
                        eventFeatureClassLrsProperties.ParentNetwork,
                        eventFeatureClassLrsProperties.EventTable, eventFeatureClassLrsProperties.QueryFilter);
                    // Null means the feature class matched neither its event table's feature class
                    // name nor its table name.
                    if (eventLayerInfo != null)
                    {
                        info.EventLayers.Add(eventLayerInfo);
                    }
                }
                catch (System.Exception exc)
                {
                    // Logging and continuing lets the remaining entries still be built when one
                    // layer cannot be read.
                    _logger.ErrorException("Unable to access layer properties for layer feature class "
                        + ((IDataset)eventFeatureClassLrsProperties.FeatureClass).Name + ".", exc);
                }
            }

            // Must run after the loop, because each event layer searches the complete list of
            // network layers.
            info.LinkEventLayersToParentNetwork();

            return info;
        }

        /// <summary>
        /// Adds at most one network layer per call: the first LRS network, across all LRSs of the
        /// workspace, whose persisted feature class name matches this polyline feature class and is
        /// not yet registered.
        /// </summary>
        private static void InspectMapLayer(EventFeatureClassLrsProperties properties, IList<Lrs> lrsList, MapInfo mapInfo)
        {
            IFeatureClass fc = properties.FeatureClass;

            // Need to get target network layer. Network feature classes are simple lines
            if (fc.ShapeType == ESRI.ArcGIS.Geometry.esriGeometryType.esriGeometryPolyline)
            {
                // There may be more than one LRSs in the geodatabase so check them all.
                // Make sure IS THE network and build network layer for it if so.
                string layerNetworkPersistFcName = ((IDataset)fc).Name;

                foreach (Lrs lrs in lrsList)
                {
                    foreach (Network network in lrs.Networks)
                    {
                        string lrsNetworkPersistFcName = network.PersistedFeatureClassName;
                        _logger.Debug("Checking for network layer candidate for layer FC = " + ((IDataset)fc).Name +
                                      ", network layer FC = " + layerNetworkPersistFcName + ", LRS network FC = " + lrsNetworkPersistFcName);

                        // Example: a layer named "gis.Routes" matches an LRS network "Routes" with
                        // schema prefix "GIS.", because the comparison ignores case.
                        if (IsSameDataset(layerNetworkPersistFcName, lrsNetworkPersistFcName, lrs.UserSchemaPrefix) &&
                            mapInfo.FindNetworkLayer(network) == null)
                        {
                            NetworkLayerInfo networkLayerInfo = BuildNetworkLayerInfo(fc, lrs, network, -1, null);

                            if (networkLayerInfo != null)
                            {
                                mapInfo.NetworkLayers.Add(networkLayerInfo);
                                return; // Single network found, don't check for multiple networks on the layer...
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Featurized event tables are matched by feature class name; other event tables only
        /// through a route event source whose event table name matches.
        /// </summary>
        private static EventLayerInfo CheckAndBuildEventLayerInfo(int layerId, IFeatureClass fc, Lrs lrs, Network network,
            EventTable eventInfo, IQueryFilter qf)
        {
            if (eventInfo.IsFeaturized)
            {
                string layerEventFcName = ((IDataset)fc).Name;
                string lrsEventFcName = eventInfo.FeatureClassName;
                _logger.Debug("Checking for event layer candidate for layer FC = " + layerEventFcName + ", LRS event FC = " + lrsEventFcName);

                if (!IsSameDataset(layerEventFcName, lrsEventFcName, lrs.UserSchemaPrefix))
                {
                    //this is not the feature class containing events
                    return null;
                }
            }
            else
            {
                if (fc is IRouteEventSource)
                {
                    ITable eventTable = (fc as IRouteEventSource).EventTable;
                    // A table that is not an IDataset gets an empty name, which IsSameDataset
                    // never matches, so the method returns null.
                    string layerEventTableName = eventTable is IDataset ? ((IDataset)eventTable).Name : "";
                    string lrsEventTableName = eventInfo.TableName.GetLocalTableName(true);
                    _logger.Debug("Checking for event layer candidate for layer event table = " + layerEventTableName + ", LRS event table = " + lrsEventTableName);

                    // Both names produced by GetLocalTableName are tried, and a match on either
                    // one is enough.
                    if (!IsSameDataset(layerEventTableName, lrsEventTableName, lrs.UserSchemaPrefix) &&
                        !IsSameDataset(layerEventTableName, eventInfo.TableName.GetLocalTableName(false), lrs.UserSchemaPrefix))
                    {
                        return null;
                    }
                }
                else
                {
                    // A non-featurized event table can only be matched through a route event
                    // source, so any other feature class is rejected.
                    return null;
                }
            }

            EventLayerInfo info = new EventLayerInfo();
            SetLayerInfoProperties(info, layerId, fc, lrs, qf);
            info.EventTable = eventInfo;
            info.ParentNetwork = network;

            return info;
        }

        /// <summary>
        /// Layer id and query filter pass through unchanged; the route id field name comes from the
        /// network's persisted feature class.
        /// </summary>
        public static NetworkLayerInfo BuildNetworkLayerInfo(IFeatureClass fc, Lrs lrs, Network network, int layerId, IQueryFilter qf)
        {
            NetworkLayerInfo info = new NetworkLayerInfo();
            SetLayerInfoProperties(info, layerId, fc, lrs, qf);
            info.Network = network;
            info.CompositeRouteIdFieldName = network.PersistedFeatureClassRouteIdFieldName;

            return info;
        }

        /// <summary>
        /// LrsInfo stays null when no LRS is given.
        /// </summary>
        private static void SetLayerInfoProperties(BaseLayerInfo info, int layerId, IFeatureClass fc, Lrs lrs, IQueryFilter qf)
        {
            info.LayerId = layerId;
            info.QueryFilter = qf;
            info.LayerFields = fc.Fields;

            if (lrs != null)
            {
                info.LrsInfo = new LrsInfo(lrs);
            }

            // A null spatial reference still yields an instance, with all its values null.
            info.SpatialReference = new SpatialReferenceInfo(fc.GetSpatialReference());
        }

        /// <summary>
        /// True when the names are equal ignoring case, or the layer name equals the schema prefix
        /// followed by the LRS name; an empty or null name never matches.
        /// </summary>
        private static bool IsSameDataset(string layerDatasetName, string lrsDatasetName, string lrsUserSchemaPrefix)
        {
            if (!string.IsNullOrEmpty(layerDatasetName) && !string.IsNullOrEmpty(lrsDatasetName))
            {
                if (layerDatasetName.Equals(lrsDatasetName, System.StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
                if (!string.IsNullOrEmpty(lrsUserSchemaPrefix) &&
                    layerDatasetName.Equals(lrsUserSchemaPrefix + lrsDatasetName, System.StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Setup connections between event layers and their parent network layer (if IS exists, e.g. target events).
        /// </summary>
        private void LinkEventLayersToParentNetwork()
        {
            // An event layer with no network layer of the same LRS id and network id keeps a null
            // ParentNetworkLayer.
            foreach (EventLayerInfo eventLayer in EventLayers)
            {
                // Takes the first match, so the target network layer wins over a matching layer
                // added later; LRS ids are compared as strings.
                NetworkLayerInfo parentNetworkLayer = NetworkLayers.FirstOrDefault(network =>
                    ((network.LrsInfo.Id == eventLayer.LrsInfo.Id) &&
                     (network.Network.NetworkId == eventLayer.ParentNetwork.NetworkId)));

                if (parentNetworkLayer != null)
                {
                    eventLayer.ParentNetworkLayer = parentNetworkLayer;
                    // Links both ways: the event layer points to one parent, while the parent
                    // collects every event layer linked to it.
                    parentNetworkLayer.ChildEventLayers.Add(eventLayer);
                }
            }
        }
	}
}
