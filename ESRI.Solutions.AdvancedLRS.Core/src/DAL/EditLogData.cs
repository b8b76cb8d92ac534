/*
 * Maps rows of the Lrs_Edit_Log table to EditLog objects and back, with the route edit payload
 * held as XML in a blob column. The constructor fixes the column names. FindFieldsIndices then
 * resolves those names against the table's fields and throws when required ones are absent. Only
 * after that can CreateObjectFromRow and UpdateRow read and write values through the resolved
 * indices. Reading exports the blob to bytes and deserializes a RouteEditModel; writing serializes
 * the model to bytes and wraps them in a memory blob stream.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core.Exceptions;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using NLog;

namespace ESRI.Solutions.AdvancedLRS.Core.DAL
{
    #region Local-Use Classes

    /// <summary>
    /// EditLog data object model
    /// </summary>
    internal class EditLogData : BaseGdbDataObject<EditLog>
    {
        #region fields

        /// <summary>
        /// Shared by all instances and used for the missing-field error, deserialization failures
        /// and debug dumps of the XML being written.
        /// </summary>
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Each descriptor starts with Index -1 and gets its index, type and nullability only when
        /// FindFieldsIndices runs, so no row access can rely on them before that.
        /// </summary>
        private readonly FieldInfo _fieldObjectId = new FieldInfo();
        private readonly FieldInfo _fieldTransactionId = new FieldInfo();
        private readonly FieldInfo _fieldTransactionDate = new FieldInfo();
        private readonly FieldInfo _fieldUserName = new FieldInfo();
        private readonly FieldInfo _fieldActivityType = new FieldInfo();
        private readonly FieldInfo _fieldLrsId = new FieldInfo();
        private readonly FieldInfo _fieldNetworkId = new FieldInfo();
        private readonly FieldInfo _fieldRouteId = new FieldInfo();
        private readonly FieldInfo _fieldToRouteId = new FieldInfo();
        private readonly FieldInfo _fieldFromDate = new FieldInfo();
        private readonly FieldInfo _fieldToDate = new FieldInfo();
        private readonly FieldInfo _fieldRouteEditActivityInfo = new FieldInfo();

        #endregion

        #region constructors

        /// <summary>
        /// Only names are set here, and they must match the table's column names exactly because
        /// lookup is by name. The payload column is named EditData, not after the property it
        /// fills.
        /// </summary>
        internal EditLogData()
        {
            _fieldObjectId.Name = "ObjectId";
            _fieldTransactionId.Name = "TransactionId";
            _fieldTransactionDate.Name = "TransactionDate";
            _fieldUserName.Name = "UserName";
            _fieldActivityType.Name = "ActivityType";
            _fieldLrsId.Name = "LrsId";
            _fieldNetworkId.Name = "NetworkId";
            _fieldRouteId.Name = "RouteId";
            _fieldToRouteId.Name = "ToRouteId";
            _fieldFromDate.Name = "FromDate";
            _fieldToDate.Name = "ToDate";
            _fieldRouteEditActivityInfo.Name = "EditData";
        }

        #endregion

        #region overridden baseGrodObject virtual funcitns

        /// <summary>
        /// Resolves every descriptor, then lists the unresolved ones. ToRouteId is resolved but
        /// left out of the check, so a table without it still passes. Any other missing column, for
        /// example RouteId, raises an LrsException whose message names the table and the
        /// comma-joined missing names.
        /// </summary>
        protected override void FindFieldsIndices(IFields fields)
        {
            _fieldObjectId.SetFieldInfo(fields);
            _fieldTransactionId.SetFieldInfo(fields);
            _fieldTransactionDate.SetFieldInfo(fields);
            _fieldUserName.SetFieldInfo(fields);
            _fieldActivityType.SetFieldInfo(fields);
            _fieldLrsId.SetFieldInfo(fields);
            _fieldNetworkId.SetFieldInfo(fields);
            _fieldRouteId.SetFieldInfo(fields);
            _fieldToRouteId.SetFieldInfo(fields);
            _fieldFromDate.SetFieldInfo(fields);
            _fieldToDate.SetFieldInfo(fields);
            _fieldRouteEditActivityInfo.SetFieldInfo(fields);
            var missingFields = FieldInfo.GetMissingFields(
                _fieldObjectId, _fieldTransactionId, _fieldTransactionDate, _fieldUserName, _fieldActivityType,
                _fieldLrsId, _fieldNetworkId, _fieldRouteId, _fieldFromDate, _fieldToDate, _fieldRouteEditActivityInfo);
            // GetMissingFields returns null when nothing is missing, so IsNullOrEmpty covers both
            // that and an empty list.
            if (!string.IsNullOrEmpty(missingFields))
            {
                string errorString = string.Format(Properties.Resources.TableIsNotSetUpProperly, "Lrs_Edit_Log") + Environment.NewLine;
                errorString += string.Format(Properties.Resources.CannotFindFields, missingFields);
                _logger.Error(errorString);
                throw new LrsException(errorString);
            }
        }

        protected override EditLog CreateObjectFromRow(IRow row)
        {
            if (row == null) throw new ArgumentNullException("row");
            // Scalar columns are converted with the extension helpers; ActivityType is read as an
            // integer and cast to the enum, matching the short that UpdateRow writes.
            var editLog = new EditLog
                {
                    ObjectId = row.OID,
                    TransactionId = row.GetValue(_fieldTransactionId).ToGuid(),
                    TransactionDate = row.GetValue(_fieldTransactionDate).ToDateTime(),
                    UserName = row.GetValue(_fieldUserName).ToNullableString(),
                    ActivityType = (ActivityTypes)row.GetValue(_fieldActivityType).ToInt(),
                    LrsId = row.GetValue(_fieldLrsId).ToNullableGuid(),
                    NetworkId = row.GetValue(_fieldNetworkId).ToNullableInt(),
                    RouteId = row.GetValue(_fieldRouteId).ToNullableString(),
                    ToRouteId = row.GetValue(_fieldToRouteId).ToNullableString(),
                    FromDate = row.GetValue(_fieldFromDate).ToNullableDateTime(),
                    ToDate = row.GetValue(_fieldToDate).ToNullableDateTime()
                };

            object xmlObject = row.GetValue(_fieldRouteEditActivityInfo);
            // A row with no EditData value yields null for the whole row rather than an EditLog
            // without a RouteEditModel, so callers must expect null entries.
            if (xmlObject == System.DBNull.Value)
                return null;

            // The blob column arrives as a COM memory blob stream, and exporting it to a variant
            // gives the raw bytes of the XML document.
            object objXmlBinary;
            ((IMemoryBlobStreamVariant)xmlObject).ExportToVariant(out objXmlBinary);
            var xmlBinary = (byte[])objXmlBinary;

            using (var stream = new MemoryStream(xmlBinary))
            {
                var serializer = new XmlSerializer(typeof(RouteEditModel));
                // On a malformed document the raw bytes are logged as UTF-8 text before the
                // original exception is rethrown with its stack intact.
                try
                {
                    editLog.RouteEditModel = (RouteEditModel)serializer.Deserialize(stream);
                }
                catch (Exception)
                {
                    _logger.Error("Cannot deserialize RouteEditModel from the following XML:");
                    _logger.Error(Encoding.UTF8.GetString(xmlBinary));
                    throw;
                }
            }
            return editLog;
        }

        /// <summary>
        /// Writes the scalar columns and then the serialized payload; FindFieldsIndices must have
        /// run first so the descriptors carry valid indices.
        /// </summary>
        protected override void UpdateRow(IRow row, EditLog editLog)
        {
            if (row == null) throw new ArgumentNullException("row");

            // The schema version is stamped on the model before serialization so that it becomes
            // part of the stored XML.
            if (editLog.RouteEditModel != null)
                editLog.RouteEditModel.PopulateSchemaVersion();

            row.SetValue(_fieldTransactionId, editLog.TransactionId);
            row.SetValue(_fieldTransactionDate, editLog.TransactionDate);
            row.SetValue(_fieldUserName, editLog.UserName);
            // The enum is stored as a short; CreateObjectFromRow reads it back with ToInt and
            // casts it.
            row.SetValue(_fieldActivityType, (short)editLog.ActivityType);
            row.SetValue(_fieldLrsId, editLog.LrsId);
            row.SetValue(_fieldNetworkId, editLog.NetworkId);
            row.SetValue(_fieldRouteId, editLog.RouteId);
            row.SetValue(_fieldToRouteId, editLog.ToRouteId);
            row.SetValue(_fieldFromDate, editLog.FromDate);
            row.SetValue(_fieldToDate, editLog.ToDate);

            byte[] xmlBinary;

            // The serializer is built from the model's runtime type, so a derived model type is
            // written with its own members.
            var serializer = new XmlSerializer(editLog.RouteEditModel.GetType());
            using (MemoryStream stream = new MemoryStream())
            {
                serializer.Serialize(stream, editLog.RouteEditModel);
                stream.Flush();
                // ToArray returns every byte written, whatever the stream's current position.
                xmlBinary = stream.ToArray();
            }

            // The check avoids decoding the whole XML into a string when debug logging is off.
            if (_logger.IsDebugEnabled)
            {
                var utf8Encoding = new UTF8Encoding();
                _logger.Debug(utf8Encoding.GetString(xmlBinary));
            }

            // The bytes are wrapped in a memory blob stream because the blob column takes that COM
            // object; this is the reverse of the export done when reading.
            var memBlobStream = new MemoryBlobStreamClass();
            IMemoryBlobStreamVariant xmlVariant = memBlobStream;
            xmlVariant.ImportFromVariant(xmlBinary);
            // The value is set directly at the resolved index instead of through the SetValue
            // helper used for the other columns.
            row.set_Value(_fieldRouteEditActivityInfo.Index, xmlVariant);
        }
        #endregion
    }

    #endregion
}
