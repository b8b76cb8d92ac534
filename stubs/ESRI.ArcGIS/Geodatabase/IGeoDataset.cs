// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    public interface IGeoDataset
    {
        ESRI.ArcGIS.Geometry.ISpatialReference SpatialReference { get; }
        ESRI.ArcGIS.Geometry.IEnvelope Extent { get; }
    }
}
