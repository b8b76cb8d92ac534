// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.Carto;
namespace ESRI.ArcGIS.Catalog
{

    public interface IGxLayer
    {
        ILayer Layer { get; set; }
    }
}
