/*
 * Generic repository facade in which every public data method checks its arguments, confirms that
 * GdbDataObject has been set, and then forwards to the matching IGdbDataObject<T> call. The
 * constructor is protected, so a derived class must assign GdbDataObject; until it does, each data
 * method throws LrsConfigurationException. Disposing only drops the reference to the data object,
 * and TemporalViewDate passes straight through to it.
 */
using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core.Exceptions;
using ESRI.Solutions.AdvancedLRS.Core.Properties;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ESRI.Solutions.AdvancedLRS.Core.DAL
{
    [ComVisible(false)]
    public class GdbBasedRepository<T> : IRepository<T>, IDisposable
    {
        /// <summary>
        /// Null means the repository is not configured; derived constructors set it.
        /// </summary>
        internal IGdbDataObject<T> GdbDataObject { get; set; }

        protected GdbBasedRepository()
        {
        }

        ~GdbBasedRepository()
        {
            // Dispose(false) has no effect, because the reference is cleared only on the disposing
            // path.
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only clears the reference; nothing here releases the data object or its table.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && GdbDataObject != null)
            {
                GdbDataObject = null;
            }
        }

        public IEnumerable<T> GetMultiple(IQueryFilter queryOrSpatialFilter = null, bool applyTemporalViewDate = true)
        {
            if (GdbDataObject == null)
            {
                throw new LrsConfigurationException(Resources.GdbDataObjectIsNotSet);
            }
            return GdbDataObject.SelectAll(queryOrSpatialFilter, applyTemporalViewDate);
        }

        public List<T> GetMultipleAsList(IQueryFilter queryOrSpatialFilter = null, bool applyTemporalViewDate = true, Action callback = null, int minimumProcessingTime = 100)
        {
            if (GdbDataObject == null)
            {
                throw new LrsConfigurationException(Resources.GdbDataObjectIsNotSet);
            }
            return GdbDataObject.SelectAllAsList(queryOrSpatialFilter, applyTemporalViewDate, callback, minimumProcessingTime);
        }

        public T GetSingleByObjectId(int objectId)
        {
            if (GdbDataObject == null)
            {
                throw new LrsConfigurationException(Resources.GdbDataObjectIsNotSet);
            }
            // Any int is forwarded as-is; unlike the Guid overload, there is no argument check.
            return GdbDataObject.SelectByObjectId(objectId);
        }

        public T GetSingleByObjectId(Guid objectId)
        {
            if (objectId == Guid.Empty)
            {
                // Guid.Empty is rejected before the configuration check, so an empty id throws
                // ArgumentNullException even on an unconfigured repository.
                throw new ArgumentNullException("objectId");
            }
            if (GdbDataObject == null)
            {
                throw new LrsConfigurationException(Resources.GdbDataObjectIsNotSet);
            }
            return GdbDataObject.SelectByObjectId(objectId);
        }

        public T GetSingleFromRow(IRow row)
        {
            if (row == null)
            {
                // A null row returns default(T) instead of throwing, and because this test comes
                // first, it does so even when GdbDataObject is unset.
                return default(T);
            }
            if (GdbDataObject == null)
            {
                throw new LrsConfigurationException(Resources.GdbDataObjectIsNotSet);
            }
            return GdbDataObject.SelectFromRow(row);
        }

        /// <summary>
        /// By default this asks for an ID-set selection with the normal option, and a null filter
        /// is passed through to the data object unchanged.
        /// </summary>
        public ISelectionSet GetSelectionSet(IQueryFilter queryOrSpatialFilter = null, esriSelectionType selType = esriSelectionType.esriSelectionTypeIDSet,
            esriSelectionOption selOption = esriSelectionOption.esriSelectionOptionNormal)
        {
            if (GdbDataObject == null)
            {
                throw new LrsConfigurationException(Resources.GdbDataObjectIsNotSet);
            }
            return GdbDataObject.GetSelectionSet(queryOrSpatialFilter, selType, selOption);
        }

        public bool Add(T entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }
            if (GdbDataObject == null)
            {
                throw new LrsConfigurationException(Resources.GdbDataObjectIsNotSet);
            }
            return GdbDataObject.Insert(entity);
        }

        /// <summary>
        /// The callback takes a string here, unlike the Action used by GetMultipleAsList; it and
        /// the minimum processing time are forwarded untouched.
        /// </summary>
        public bool Add(ICollection<T> entities, Action<string> callback = null, int minimumProcessingTime = 100)
        {
            if (entities == null)
            {
                throw new ArgumentNullException("entities");
            }
            if (GdbDataObject == null)
            {
                throw new LrsConfigurationException(Resources.GdbDataObjectIsNotSet);
            }
            return GdbDataObject.Insert(entities, callback, minimumProcessingTime);
        }

        public bool Update(T entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }
            if (GdbDataObject == null)
            {
                throw new LrsConfigurationException(Resources.GdbDataObjectIsNotSet);
            }
            return GdbDataObject.Update(entity);
        }

        public bool Update(ICollection<T> entities)
        {
            if (entities == null)
            {
                throw new ArgumentNullException("entities");
            }
            if (GdbDataObject == null)
            {
                throw new LrsConfigurationException(Resources.GdbDataObjectIsNotSet);
            }
            return GdbDataObject.Update(entities);
        }

        public bool Delete(T entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }
            if (GdbDataObject == null)
            {
                throw new LrsConfigurationException(Resources.GdbDataObjectIsNotSet);
            }
            return GdbDataObject.Delete(entity);
        }

        public bool Delete(ICollection<T> entities)
        {
            if (entities == null)
            {
                throw new ArgumentNullException("entities");
            }
            if (GdbDataObject == null)
            {
                throw new LrsConfigurationException(Resources.GdbDataObjectIsNotSet);
            }
            return GdbDataObject.Delete(entities);
        }

        public bool Delete(IQueryFilter queryOrSpatialFilter)
        {
            // Deleting by filter requires a non-null filter, whereas the read methods accept null
            // as their default.
            if (queryOrSpatialFilter == null)
            {
                throw new ArgumentNullException("queryOrSpatialFilter");
            }
            if (GdbDataObject == null)
            {
                throw new LrsConfigurationException(Resources.GdbDataObjectIsNotSet);
            }
            return GdbDataObject.Delete(queryOrSpatialFilter);
        }

        public DateTime? TemporalViewDate
        {
            // Reads null and silently ignores writes while GdbDataObject is unset, so a date set
            // before the data object is assigned is lost.
            get { return GdbDataObject != null ? GdbDataObject.TemporalViewDate : null; }
            set
            {
                if (GdbDataObject != null)
                {
                    GdbDataObject.TemporalViewDate = value;
                }
            }
        }
    }
}
