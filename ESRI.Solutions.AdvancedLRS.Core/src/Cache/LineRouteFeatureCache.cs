/*
 * Caches the network routes of a line-capable network, grouped by line id. The base cache's Load
 * reads them in batches, and its Get reads one id at a time; both call Query. Each record that the
 * base accepts as new by object id is also indexed by route id. FindByRouteId therefore answers
 * only from routes already loaded by line id and never queries. Get returns a line's routes in
 * line order. Set TemporalViewDate before loading, because ids that are already loaded are not
 * queried again.
 */
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Properties;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using NLog;

namespace ESRI.Solutions.AdvancedLRS.Core.Cache
{
    public sealed class LineRouteFeatureCache : IdBasedRecordCache<NetworkRoute>
    {
        //State
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly IWorkspace _workspace;
        private readonly Network _network;

        //Works
        private readonly NetworkRouteRepository _repository;

        //Derived
        private readonly Dictionary<string, List<NetworkRoute>> _recordsByRouteId = new Dictionary<string, List<NetworkRoute>>();

        public LineRouteFeatureCache(Lrs lrs, Network network, IFeatureClass networkFC = null)
        {
            // Only networks that support lines can be keyed by line id; any other network throws
            // with a message built from the network name.
            if (!network.SupportsLines)
            {
                throw new System.Exception(string.Format(Resources.NonStationSeriesNetwork, network.Name));
            }
            if (networkFC == null)
            {
                networkFC = DynamicFeatureClass.GetNetworkFeatureClass(lrs, network);
            }

            _network = network;
            _workspace = lrs.FeatureWorkspace as IWorkspace;
            _repository = new NetworkRouteRepository(lrs, network.NetworkId, false, networkFC as ITable);

            IdFieldName = network.LineIdFieldName;
            // Whether the line id field is a string decides whether the base quotes ids in the
            // where clauses it builds.
            IsStringId = networkFC.Fields.IsStringFieldType(IdFieldName);
        }

        public override IEnumerable<NetworkRoute> Get(string lineId)
        {
            return InLineOrder(base.Get(lineId));
        }

        /// <summary>
        /// Sorts by LineOrder with null as 0, then by RouteId, then by FromDate with null first;
        /// for example, orders 2, null, 1 come out as null, 1, 2.
        /// </summary>
        private IEnumerable<NetworkRoute> InLineOrder(IEnumerable<NetworkRoute> records)
        {
            return records
                .OrderBy(route => route.LineOrder ?? 0)
                .ThenBy(route => route.RouteId)
                .ThenBy(route => route.FromDate == null ? System.DateTime.MinValue : (System.DateTime) route.FromDate);
        }

        public IEnumerable<NetworkRoute> FindByRouteId(string routeId)
        {
            if (string.IsNullOrEmpty(routeId)) return Enumerable.Empty<NetworkRoute>();

            List<NetworkRoute> records;
            _recordsByRouteId.TryGetValue(routeId, out records);

            // It is more efficient to return an empty enumerable here. It avoids
            // loops that otherwise have to check for a null result.
            return records ?? Enumerable.Empty<NetworkRoute>();
        }

        public override void Clear()
        {
            base.Clear();
            _recordsByRouteId.Clear();
        }

        protected override void Query(string whereClause)
        {
            var queryFilter = new QueryFilter {WhereClause = whereClause};
            if (TemporalViewDate != null)
            {
                queryFilter.AppendTemporalFilter(_network.FromDateFieldName, _network.ToDateFieldName,
                    TemporalViewDate, _workspace);
            }

            Logger.Debug("Line route cache where clause: " + queryFilter.WhereClause);

            foreach (NetworkRoute record in _repository.GetMultipleAsList(queryFilter))
            {
                // The secondary index is fed only when the base accepts the object id as new, so a
                // route returned by overlapping queries is not listed twice under its route id.
                if (AddRecordToCache(record.ObjectId, record.LineId, record))
                {
                    AddRecordToSecondaryCache(record);
                }
            }
        }

        private void AddRecordToSecondaryCache(NetworkRoute record)
        {
            string routeId = record.RouteId;
            // Routes without a route id stay reachable by line id but not through FindByRouteId.
            if (string.IsNullOrEmpty(routeId)) return;

            _recordsByRouteId.GetOrAdd(routeId).Add(record);
        }
    }
}
