/*
 * Contract for reading and writing business objects of type T against geodatabase rows. It covers
 * selection by filter, object id or row, plus single and bulk inserts, updates and deletes. It has
 * no access modifier, so it is internal to this assembly. TemporalViewDate is state shared across
 * calls, used by the selects whose applyTemporalViewDate flag is set.
 */
using System;
using System.Collections.Generic;
using ESRI.ArcGIS.Geodatabase;

namespace ESRI.Solutions.AdvancedLRS.Core.DAL
{
    interface IGdbDataObject<T>
    {
        /// <summary>
        /// Gets or sets the date used to perform temporal querying.
        /// </summary>
        Nullable<DateTime> TemporalViewDate { get; set; }

        IEnumerable<T> SelectAll(IQueryFilter queryOrSpatialFilter, bool applyTemporalViewDate);
        List<T> SelectAllAsList(IQueryFilter queryOrSpatialFilter, bool applyTemporalViewDate, Action callback, int minimumProcessingTime);
        T SelectByObjectId(int objectId);
        /// <summary>
        /// Overload keyed by a Guid rather than an integer object id.
        /// </summary>
        T SelectByObjectId(Guid objectId);
        T SelectFromRow(IRow row);
        ISelectionSet GetSelectionSet(IQueryFilter queryOrSpatialFilter, esriSelectionType selType, esriSelectionOption selOption);

        bool Insert(T businessObject);
        bool Insert(ICollection<T> entities);
        bool Insert(ICollection<T> entities, Action<string> callback, int minimumProcessingTime);

        bool Update(T businessObject);
        bool Update(ICollection<T> entities);

        bool Delete(T businessObject);
        bool Delete(int objectId);
        bool Delete(ICollection<T> entities);
        bool Delete(IQueryFilter queryOrSpatialFilter);

    }
}
