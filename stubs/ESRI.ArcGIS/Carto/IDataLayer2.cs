// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Carto
{
    public interface IDataLayer2
    {
        ESRI.ArcGIS.esriSystem.IName DataSourceName { get; set; }
        bool Connect(ESRI.ArcGIS.esriSystem.IName pOptRepairName);
        void Disconnect();
    }
}
