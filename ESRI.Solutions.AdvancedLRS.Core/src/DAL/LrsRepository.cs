/*
 * Repository for LRS definitions bound to one Lrs_Metadata table chosen by a user schema prefix,
 * with static helpers that search across schemas. In a remote database workspace the helpers
 * enumerate every schema that has an Lrs_Metadata table and build one repository per schema. In
 * any other workspace they use the unprefixed table name.
 */
using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using NLog;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ESRI.Solutions.AdvancedLRS.Core.DAL
{
    [ComVisible(false)]
    public class LrsRepository : GdbBasedRepository<Lrs>
    {
        private static Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The table is opened immediately, and the prefix is prepended as-is with no separator
        /// added; a null prefix concatenates as empty, giving "Lrs_Metadata".
        /// </summary>
        public LrsRepository(IFeatureWorkspace featureWorkspace, string userSchemaPrefix)
        {
            if (featureWorkspace == null)
            {
                throw new ArgumentNullException("featureWorkspace");
            }

            var gdbDataObject = new LrsData(featureWorkspace);
            gdbDataObject.DataObjectTable = featureWorkspace.OpenTable(userSchemaPrefix + "Lrs_Metadata");
            GdbDataObject = gdbDataObject;
        }

        private LrsRepository()
        {
        }

        /// <summary>
        /// Results from all schemas are concatenated in the order the schemas are enumerated; when
        /// no schema has the table, an empty list is returned.
        /// </summary>
        public static List<Lrs> GetMultipleAsList(IFeatureWorkspace featureWorkspace, IQueryFilter queryOrSpatialFilter = null)
        {
            if (featureWorkspace == null)
            {
                throw new ArgumentNullException("featureWorkspace");
            }

            //
            // Search in all schemas.
            //
            if (featureWorkspace is IRemoteDatabaseWorkspace)
            {
                List<SDEDatasetProperties> datasets;
                List<Lrs> list;

                datasets = GdbUtil.QualifyDatasetNameForAllSchemas(featureWorkspace as IWorkspace, esriDatasetType.esriDTTable, "Lrs_Metadata");
                list = new List<Lrs>();
                if (!datasets.IsEmpty())
                {
                    foreach (SDEDatasetProperties dataset in datasets)
                    {
                        // Each schema needs its own repository, because the table is fixed when
                        // the repository is constructed.
                        var repository = new LrsRepository(featureWorkspace, dataset.UserSchemaPrefix);
                        var innerList = repository.GetMultipleAsList(queryOrSpatialFilter);
                        list.AddRange(innerList);
                    }
                }
                return list;
            }
            //
            // Search only without a schema prefix.
            //
            else
            {
                var repository = new LrsRepository(featureWorkspace, "");
                return repository.GetMultipleAsList(queryOrSpatialFilter);
            }
        }

        /// <summary>
        /// In a remote database, returns the first match in schema enumeration order, or null when
        /// no schema has the table or none holds the id; in any other workspace it forwards to a
        /// single unprefixed repository.
        /// </summary>
        public static Lrs GetSingleByObjectId(IFeatureWorkspace featureWorkspace, Guid objectId)
        {
            if (featureWorkspace == null)
            {
                throw new ArgumentNullException("featureWorkspace");
            }

            //
            // Search in all schemas.
            //
            if (featureWorkspace is IRemoteDatabaseWorkspace)
            {
                List<SDEDatasetProperties> datasets;
                Lrs lrs;

                datasets = GdbUtil.QualifyDatasetNameForAllSchemas(featureWorkspace as IWorkspace, esriDatasetType.esriDTTable, "Lrs_Metadata");
                if (!datasets.IsEmpty())
                {
                    foreach (SDEDatasetProperties dataset in datasets)
                    {
                        var repository = new LrsRepository(featureWorkspace, dataset.UserSchemaPrefix);
                        lrs = repository.GetSingleByObjectId(objectId);
                        if (lrs != null)
                        {
                            return lrs;
                        }
                    }
                }
            }
            //
            // Search only without a schema prefix.
            //
            else
            {
                var repository = new LrsRepository(featureWorkspace, "");
                return repository.GetSingleByObjectId(objectId);
            }
            return null;
        }

        /// <summary>
        /// Skips the schema search and queries only the table under the given prefix.
        /// </summary>
        public static Lrs GetSingleByObjectId(IFeatureWorkspace featureWorkspace, Guid objectId, string userSchemaPrefix)
        {
            if (featureWorkspace == null)
            {
                throw new ArgumentNullException("featureWorkspace");
            }

            var repository = new LrsRepository(featureWorkspace, userSchemaPrefix);
            return repository.GetSingleByObjectId(objectId);
        }
    }
}
