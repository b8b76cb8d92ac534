/*
 * Maps rows of the Lrs_Locks table to RouteLock objects and back for the base data object class.
 * The constructor sets the default column names, and FindFieldsIndices resolves them against the
 * table's fields. If any are absent it logs and throws an LrsException. The two row methods then
 * read and write through those resolved FieldInfo instances, so they depend on the lookups done in
 * FindFieldsIndices.
 */
using System;
using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Properties;
using NLog;
using ESRI.Solutions.AdvancedLRS.Core.Exceptions;
using ESRI.Solutions.AdvancedLRS.Core.Utils;

namespace ESRI.Solutions.AdvancedLRS.Core.DAL
{
    /// <summary>
    /// Data object for retrieving and updating RouteLock objects in the Lrs_Locks table in the geodatabase.
    /// </summary>
    class RouteLockData : BaseGdbDataObject<RouteLock>
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// One FieldInfo per Lrs_Locks column, each named in the constructor and matched to the
        /// table schema in FindFieldsIndices.
        /// </summary>
        private readonly FieldInfo _fieldObjectId = new FieldInfo();
        private readonly FieldInfo _fieldNetworkId = new FieldInfo();
        private readonly FieldInfo _fieldRouteId = new FieldInfo();
        private readonly FieldInfo _fieldLockUser = new FieldInfo();
        private readonly FieldInfo _fieldLockVersion = new FieldInfo();
        private readonly FieldInfo _fieldLockDateTime = new FieldInfo();
        private readonly FieldInfo _fieldEventFeatureClass = new FieldInfo();

        internal RouteLockData() {
            // Default Lrs_Locks field names.
            _fieldObjectId.Name = "ObjectId";
            _fieldNetworkId.Name = "NetworkId";
            _fieldRouteId.Name = "RouteId";
            _fieldLockUser.Name = "LockUser";
            _fieldLockVersion.Name = "LockVersion";
            _fieldLockDateTime.Name = "LockDateTime";
            _fieldEventFeatureClass.Name = "EventFeatureClass";
        }

        /// <summary>
        /// Resolves every column first and only then collects the missing ones, so a single
        /// exception names all absent columns rather than stopping at the first. ObjectId is
        /// required here, though CreateObjectFromRow reads the id from row.OID instead.
        /// </summary>
        protected override void FindFieldsIndices(IFields fields) {
            _fieldObjectId.SetFieldInfo(fields);
            _fieldNetworkId.SetFieldInfo(fields);
            _fieldRouteId.SetFieldInfo(fields);
            _fieldLockUser.SetFieldInfo(fields);
            _fieldLockVersion.SetFieldInfo(fields);
            _fieldLockDateTime.SetFieldInfo(fields);
            _fieldEventFeatureClass.SetFieldInfo(fields);
            string missingFields = FieldInfo.GetMissingFields(_fieldObjectId, _fieldNetworkId, _fieldRouteId, _fieldLockUser, _fieldLockVersion, _fieldLockDateTime, _fieldEventFeatureClass);
            if (!string.IsNullOrEmpty(missingFields)) {
                // The message has two lines: the table-not-set-up text for Lrs_Locks, then the
                // list of missing field names.
                string error = string.Format(Resources.TableIsNotSetUpProperly, "Lrs_Locks") + Environment.NewLine;
                error += string.Format(Resources.CannotFindFields, missingFields);
                _logger.Error(error);
                throw new LrsException(error);
            }
        }

        /// <summary>
        /// ObjectId comes from row.OID rather than _fieldObjectId. NetworkId is converted to an int
        /// and LockDateTime to a DateTime. The text columns go through ToNullableString.
        /// </summary>
        protected override RouteLock CreateObjectFromRow(IRow row) {
            if (row == null) {
                throw new ArgumentNullException("row");
            }
            return new RouteLock
            {
                ObjectId = row.OID,
                NetworkId = row.GetValue(_fieldNetworkId).ToInt(),
                RouteId = row.GetValue(_fieldRouteId).ToNullableString(),
                LockUser = row.GetValue(_fieldLockUser).ToNullableString(),
                LockVersion = row.GetValue(_fieldLockVersion).ToNullableString(),
                LockDateTime = row.GetValue(_fieldLockDateTime).ToDateTime(),
                EventFeatureClass = row.GetValue(_fieldEventFeatureClass).ToNullableString()
            };
        }

        /// <summary>
        /// Writes every lock column except ObjectId, since the object id is assigned by the
        /// geodatabase and is not a settable attribute.
        /// </summary>
        protected override void UpdateRow(IRow row, RouteLock routeLock) {
            if (row == null) {
                throw new ArgumentNullException("row");
            }
            row.SetValue(_fieldNetworkId, routeLock.NetworkId);
            row.SetValue(_fieldRouteId, routeLock.RouteId);
            row.SetValue(_fieldLockUser, routeLock.LockUser);
            row.SetValue(_fieldLockVersion, routeLock.LockVersion);
            row.SetValue(_fieldLockDateTime, routeLock.LockDateTime);
            row.SetValue(_fieldEventFeatureClass, routeLock.EventFeatureClass);
        }
    }
}
