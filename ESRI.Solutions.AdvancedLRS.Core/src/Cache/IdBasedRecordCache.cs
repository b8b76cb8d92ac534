using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using NLog;

namespace ESRI.Solutions.AdvancedLRS.Core.Cache
{
    /// <summary>
    /// A read-through cache of records grouped by string id. Subclasses run the query and hand each
    /// record to AddRecordToCache. An id once queried is not queried again until Clear, even if
    /// nothing matched.
    /// </summary>
    public abstract class IdBasedRecordCache<T> where T : class
    {
        //State
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly Dictionary<string, List<T>> _records = new Dictionary<string, List<T>>();
        private readonly HashSet<string> _loadedRecordIds = new HashSet<string>();
        private readonly HashSet<int> _loadedObjectIds = new HashSet<int>();
        /// <summary>
        /// Synthetic object ids count down from -10, so they stay clear of -1, which marks a record
        /// with no object id.
        /// </summary>
        private int _syntheticOID = -10;

        protected abstract void Query(string whereClause);

        // A maximum of 1000 records to be cached to avoid an Inclause larger than 1001
        // This counts for SQLServer 2005 and must be looked into for later versions, a larger number may work
        private const int MaxRecordsToCache = 1000;

        public DateTime? TemporalViewDate { get; set; }
        protected string IdFieldName { get; set; }
        protected bool IsStringId { get; set; }

        public void Load(ICollection<string> ids)
        {
            if (ids.IsEmpty()) return;

            // Ensure we're not double-processing a batch of ids by calling
            // Distinct. Also, sort both batches and the ids in the batch to make
            // unit test assertions easier. The in clause ends up being sorted
            // because the ids are sorted; we don't do a special ordering for
            // efficiency when building the in clause.
            List<string> idList = (ids is HashSet<string>)
                ? ids.ToList()
                : ids.Distinct().ToList();

            idList.Sort();

            // Ids are queried in batches of at most 1000. For example, 2500 ids give three queries
            // covering indexes 0-999, 1000-1999 and 2000-2499.
            for (int start = 0; start < idList.Count; start += MaxRecordsToCache)
            {
                var end = Math.Min(start + MaxRecordsToCache, idList.Count);
                string whereClause = idList.BuildSqlInClause(start, end, IdFieldName, IsStringId);

                if (string.IsNullOrWhiteSpace(whereClause))
                {
                    Logger.Warn("Skipping an empty where clause query when caching records.");
                    continue;
                }

                Query(whereClause);
            }

            // Every requested id is marked loaded, including ids in skipped batches and ids with
            // no matching record. Get will not query them again.
            _loadedRecordIds.UnionWith(idList);
        }

        public virtual IEnumerable<T> Get(string id)
        {
            if (string.IsNullOrEmpty(id)) return Enumerable.Empty<T>();

            if (!_loadedRecordIds.Contains(id))
            {
                // This is a single-id query for ids not covered by an earlier Load. Single quotes
                // are escaped before the value is quoted for string fields.
                string whereClause = IdFieldName + "=" + id.EscapeSingleQuotes().Enquote(IsStringId);
                Query(whereClause);
                // The id is marked loaded even when the query found nothing, so misses are cached
                // as well.
                _loadedRecordIds.Add(id);
            }

            List<T> records;
            _records.TryGetValue(id, out records);

            // It is more efficient to return an empty enumerable here. It avoids
            // loops that otherwise have to check for a null result.
            return records ?? Enumerable.Empty<T>();
        }

        public IEnumerable<T> GetAll()
        {
            return _records.Values.SelectMany(list => list);
        }

        public virtual void Clear()
        {
            _records.Clear();
            _loadedRecordIds.Clear();
            _loadedObjectIds.Clear();
        }

        protected bool AddRecordToCache(int oid, string recordId, T record)
        {
            if (oid == -1) // Shapefile
            {
                // Each such record gets a fresh id, so records without an object id are never
                // treated as duplicates.
                oid = _syntheticOID--;
            }

            // Records whose object id was already cached are dropped. The return value tells the
            // subclass whether the record was new.
            if (_loadedObjectIds.Contains(oid)) return false;

            _loadedObjectIds.Add(oid);
            _records.GetOrAdd(recordId).Add(record);
            return true;
        }
    }
}
