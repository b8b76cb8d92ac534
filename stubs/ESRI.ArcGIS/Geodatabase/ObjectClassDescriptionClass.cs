// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.esriSystem;

namespace ESRI.ArcGIS.Geodatabase
{
    /// <summary>What a plain object class (table) needs: an object id field.</summary>
    public class ObjectClassDescriptionClass : IObjectClassDescription
    {
        public const string InstanceClassId = "{7F2BC55C-B902-43D0-A566-AA47EA9F0001}";

        public UID InstanceCLSID
        {
            get { return new UIDClass { Value = InstanceClassId }; }
        }

        public UID ClassExtensionCLSID
        {
            get { return null; }
        }

        public string AliasName
        {
            get { return string.Empty; }
        }

        public string ModelName
        {
            get { return string.Empty; }
        }

        public virtual IFields RequiredFields
        {
            get
            {
                Fields fields = new Fields();
                FieldClass oid = new FieldClass();
                oid.Name_2 = "OBJECTID";
                oid.Type_2 = esriFieldType.esriFieldTypeOID;
                oid.IsNullable_2 = false;
                fields.AddField(oid);
                return fields;
            }
        }
    }
}
