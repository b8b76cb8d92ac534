/*
 * Reads and writes LRS definitions stored as rows of a metadata table, where the whole Lrs is
 * XML-serialized into a blob Metadata column and its id, name and description are also kept in
 * their own columns. FindFieldsIndices resolves the five fixed column names to the indices used by
 * CreateObjectFromRow and UpdateRow, and it throws if any is missing. On read, the column values
 * overwrite the matching deserialized properties, and the feature workspace and the table's user
 * schema prefix are attached to the result.
 */
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core.Exceptions;
using ESRI.Solutions.AdvancedLRS.Core.Properties;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using NLog;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace ESRI.Solutions.AdvancedLRS.Core.DAL
{
    internal class LrsData : BaseGdbDataObject<Lrs>
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Attached to every Lrs that is read or inserted.
        /// </summary>
        private readonly IFeatureWorkspace _featureWorkspace;

        /// <summary>
        /// These indices stay -1 until FindFieldsIndices runs; once it returns without throwing,
        /// all five are valid.
        /// </summary>
        private int _ixObjectId = -1;
        private int _ixLrsId = -1;
        private int _ixName = -1;
        private int _ixDescription = -1;
        private int _ixMetadata = -1;

        private LrsData()
        {
        }

        internal LrsData(IFeatureWorkspace featureWorkspace)
        {
            _featureWorkspace = featureWorkspace;
            if (featureWorkspace == null)
            {
                _logger.Error("featureWorkspace is null.");
                throw new ArgumentNullException("featureWorkspace");
            }
        }

        private void RehydrateLrs(Lrs lrs)
        {
            lrs.FeatureWorkspace = _featureWorkspace;
        }

        protected override string IdFieldName
        {
            // Names the same LrsId column that FindFieldsIndices looks up.
            get { return "LrsId"; }
        }

        protected override Lrs CreateObjectFromRow(IRow row)
        {
            if (row == null)
            {
                throw new ArgumentNullException("row");
            }

            Lrs entity = null;
            object value;
            IMemoryBlobStreamVariant blob;
            byte[] data;
            XmlSerializer ser;

            //
            // Deserialize XML.
            //
            value = row.get_Value(_ixMetadata);
            if (value == DBNull.Value)
            {
                // A row with no Metadata blob yields null instead of an Lrs built from the other
                // columns alone.
                return null;
            }
            blob = (IMemoryBlobStreamVariant)value;
            blob.ExportToVariant(out object obj);
            // The blob is exported to a variant holding a byte array, which is then read as the
            // serialized XML.
            data = (byte[])obj;

            //
            // Hydrating our Lrs from XML.
            //
            using (var stream = new MemoryStream(data))
            {
                ser = new XmlSerializer(typeof(Lrs));
                try
                {
                    entity = (Lrs)ser.Deserialize(stream);
                }
                catch (Exception)
                {
                    _logger.Error("Cannot deserialize ALRS from the following XML:");
                    _logger.Error(Encoding.UTF8.GetString(data));
                    // The raw bytes are logged as UTF-8 text before the exception is rethrown with
                    // its original stack trace.
                    throw;
                }
            }
            // Column values replace whatever the XML held for these properties; a DBNull name or
            // description becomes an empty string through ToString.
            entity.ObjectId = int.Parse(row.get_Value(_ixObjectId).ToString());
            entity.LrsId = row.get_Value(_ixLrsId).ToGuid();
            entity.Name = row.get_Value(_ixName).ToString();
            entity.Description = row.get_Value(_ixDescription).ToString();
            RehydrateLrs(entity);
            // The prefix is derived from the table this data object reads, so definitions loaded
            // from different schemas carry different prefixes.
            entity.UserSchemaPrefix = GdbUtil.GetUserSchemaPrefix(DataObjectTable as IDataset);

            return entity;
        }

        protected override void AfterDelete(Lrs lrs)
        {
        }

        protected override void BeforeInsert(Lrs lrs)
        {
            if (lrs == null)
            {
                _logger.Error("lrs is null.");
                throw new ArgumentNullException("lrs");
            }
            if (lrs.LrsId == Guid.Empty)
            {
                // An empty id is replaced with a new Guid, so every inserted definition gets a
                // non-empty LrsId.
                lrs.LrsId = Guid.NewGuid();
            }
            lrs.FeatureWorkspace = _featureWorkspace;
        }

        protected override void UpdateRow(IRow row, Lrs lrs)
        {
            if (row == null)
            {
                throw new ArgumentNullException("row");
            }
            // The id is stored in its bracketed upper-case text form, which CreateObjectFromRow
            // turns back into a Guid with ToGuid.
            row.set_Value(_ixLrsId, lrs.LrsId.ToBracketedUpperCaseString());
            row.set_Value(_ixName, lrs.Name);
            row.set_Value(_ixDescription, lrs.Description);

            //
            // Serializing the given Lrs:
            //
            var ser = new XmlSerializer(lrs.GetType());
            byte[] data = null;
            using (var stream = new MemoryStream())
            {
                ser.Serialize(stream, lrs);
                stream.Flush();
                data = stream.ToArray();
            }
            // The full XML is logged only when debug logging is enabled, which avoids decoding it
            // on every write.
            if (_logger.IsDebugEnabled)
            {
                UTF8Encoding encoding = new UTF8Encoding();
                _logger.Debug(encoding.GetString(data));
            }
            IMemoryBlobStreamVariant blob = new MemoryBlobStreamClass();
            blob.ImportFromVariant(data);
            row.set_Value(_ixMetadata, blob);
        }

        /// <summary>
        /// All five columns are required. Each missing name is appended with a ", " prefix, and
        /// Substring(2) then strips the leading separator; for example, with Name and Metadata
        /// missing the list becomes "Name, Metadata" before the configuration exception is thrown.
        /// </summary>
        protected override void FindFieldsIndices(IFields fields)
        {
            string missingFields;

            missingFields = "";
            _ixObjectId = fields.FindField("ObjectId");
            if (_ixObjectId == -1)
            {
                missingFields += ", ObjectId";
            }
            _ixLrsId = fields.FindField("LrsId");
            if (_ixLrsId == -1)
            {
                missingFields += ", LrsId";
            }
            _ixName = fields.FindField("Name");
            if (_ixName == -1)
            {
                missingFields += ", Name";
            }
            _ixDescription = fields.FindField("Description");
            if (_ixDescription == -1)
            {
                missingFields += ", Description";
            }
            _ixMetadata = fields.FindField("Metadata");
            if (_ixMetadata == -1)
            {
                missingFields += ", Metadata";
            }

            if (!string.IsNullOrEmpty(missingFields))
            {
                string message = string.Format(Resources.CannotFindFields, "Lrs_Metadata", missingFields.Substring(2));
                _logger.Error(message);
                throw new LrsConfigurationException(message);
            }
        }
    }
}
