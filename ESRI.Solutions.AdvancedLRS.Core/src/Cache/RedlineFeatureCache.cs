/*
 * Caches redline records grouped by route id. The base cache's Load and Get build the where
 * clauses, and Query reads the matching redlines and keeps each object id once.
 */
using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using NLog;


namespace ESRI.Solutions.AdvancedLRS.Core.Cache
{
    public class RedlineFeatureCache : IdBasedRecordCache<Redline>
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        private readonly RedlineRepository _repository;

        public RedlineFeatureCache(Lrs lrs, IFeatureClass redlineFC = null)
        {
            if (redlineFC == null)
            {
                redlineFC = lrs.RedlineFeatureClass;
            }

            _repository = new RedlineRepository(lrs, redlineFC as ITable);
            IdFieldName = lrs.FieldNames.Redline.RouteId;
            // Whether the route id field is a string decides whether the base quotes ids in its
            // filters.
            IsStringId = redlineFC.Fields.IsStringFieldType(IdFieldName);
        }

        protected override void Query(string whereClause)
        {
            var queryFilter = new QueryFilter {WhereClause = whereClause};
            // Unlike the route caches, Query adds no temporal filter, so TemporalViewDate has no
            // effect on redlines.
            _logger.Debug("Redline cache where clause: " + queryFilter.WhereClause);

            foreach (Redline record in _repository.GetMultipleAsList(queryFilter))
            {
                AddRecordToCache(record.ObjectId, record.RouteId, record);
            }
        }
    }
}
