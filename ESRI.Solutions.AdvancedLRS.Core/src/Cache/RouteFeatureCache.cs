/*
 * Caches network routes grouped by route id, filled on demand by the base cache's Get or in
 * batches by its Load; both end in Query. Query narrows the filter when a TemporalViewDate is set
 * and hands each record to the base, which drops object ids it already holds.
 */
using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using NLog;

namespace ESRI.Solutions.AdvancedLRS.Core.Cache
{
    /// <summary>
    /// Read-through cache for event routes.
    /// </summary>
    public sealed class RouteFeatureCache : IdBasedRecordCache<NetworkRoute>
    {
        //State
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly IWorkspace _workspace;
        private readonly Network _network;

        //Works
        private readonly NetworkRouteRepository _repository;

        public RouteFeatureCache(Lrs lrs, Network network, IFeatureClass networkFC = null)
        {
            if (networkFC == null)
            {
                networkFC = DynamicFeatureClass.GetNetworkFeatureClass(lrs, network);
            }

            _network = network;
            _workspace = lrs.FeatureWorkspace as IWorkspace;
            _repository = new NetworkRouteRepository(lrs, network.NetworkId, false, networkFC as ITable);

            // The key is the route id field of the network's persisted feature class, and that
            // field's type decides whether ids are quoted.
            IdFieldName = network.PersistedFeatureClassRouteIdFieldName;
            IsStringId = networkFC.Fields.IsStringFieldType(IdFieldName);
        }

        protected override void Query(string whereClause)
        {
            var queryFilter = new QueryFilter {WhereClause = whereClause};
            // With a view date, the filter is extended using the network's from and to date fields
            // and the workspace. Set the date before ids load, because loaded ids are not queried
            // again.
            if (TemporalViewDate != null)
            {
                queryFilter.AppendTemporalFilter(_network.FromDateFieldName, _network.ToDateFieldName,
                    TemporalViewDate, _workspace);
            }

            Logger.Debug("Route cache where clause: " + queryFilter.WhereClause);

            foreach (NetworkRoute record in _repository.GetMultipleAsList(queryFilter))
            {
                AddRecordToCache(record.ObjectId, record.RouteId, record);
            }
        }
    }
}
