// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    public interface IMetadata
    {
        ESRI.ArcGIS.esriSystem.IPropertySet Metadata { get; set; }
        void Synchronize(esriMetadataSyncAction action, int interval);
    }
}
