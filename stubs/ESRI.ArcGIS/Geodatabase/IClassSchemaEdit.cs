// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    public interface IClassSchemaEdit
    {
        void AlterAliasName(string Name);
        void AlterDefaultValue(string FieldName, object Value);
        void AlterDomain(string FieldName, IDomain Domain);
        void AlterFieldAliasName(string FieldName, string AliasName);
        void AlterInstanceCLSID(ESRI.ArcGIS.esriSystem.UID InstanceCLSID);
        void AlterClassExtensionCLSID(ESRI.ArcGIS.esriSystem.UID ClassExtensionCLSID, ESRI.ArcGIS.esriSystem.IPropertySet classExtensionProperties);
    }
}
