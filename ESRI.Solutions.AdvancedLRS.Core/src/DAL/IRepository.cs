/*
 * Public repository contract for entities of type T, marked ComVisible(false) so it is left out of
 * COM exposure. Optional parameters let callers omit the filter (null), keep applying
 * TemporalViewDate (true), and get a minimum processing time of 100 on the callback overloads.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.Geodatabase;

namespace ESRI.Solutions.AdvancedLRS.Core.DAL
{
    [ComVisible(false)]
    public interface IRepository<T>
    {
        /// <summary>
        /// Gets or sets the date used to perform temporal querying.
        /// This is an optional property.
        /// </summary>
        Nullable<DateTime> TemporalViewDate { get; set; }

        IEnumerable<T> GetMultiple(IQueryFilter queryOrSpatialFilter = null, bool applyTemporalViewDate = true);
        List<T> GetMultipleAsList(IQueryFilter queryOrSpatialFilter = null, bool applyTemporalViewDate = true, Action callback = null, int minimumProcessingTime = 100);
        T GetSingleByObjectId(int objectId);
        T GetSingleFromRow(IRow row);

        bool Add(T entity);
        /// <summary>
        /// Bulk add: its callback takes a string, unlike the parameterless Action of
        /// GetMultipleAsList.
        /// </summary>
        bool Add(ICollection<T> entities, Action<string> callback = null, int minimumProcessingTime = 100);
        bool Update(T entity);
        bool Update(ICollection<T> entities);
        bool Delete(T entity);
        bool Delete(ICollection<T> entities);
        bool Delete(IQueryFilter queryOrSpatialFilter);
    }
}
