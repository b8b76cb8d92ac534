// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    public interface IClass
    {
        void AddField(IField Field);
        void AddIndex(IIndex Index);
        ESRI.ArcGIS.esriSystem.UID CLSID { get; }
        void DeleteField(IField Field);
        void DeleteIndex(IIndex Index);
        ESRI.ArcGIS.esriSystem.UID EXTCLSID { get; }
        object Extension { get; }
        ESRI.ArcGIS.esriSystem.IPropertySet ExtensionProperties { get; }
        IFields Fields { get; }
        int FindField(string Name);
        bool HasOID { get; }
        IIndexes Indexes { get; }
        string OIDFieldName { get; }
    }
}
