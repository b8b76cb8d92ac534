// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.Geodatabase;

namespace ESRI.ArcGIS.Geoprocessing
{
    /// <summary>The data type of a plain layer value (the parts only test for it).</summary>
    public interface GPLayerType : IGPDataType
    {
    }
}
