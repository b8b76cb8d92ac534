// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.Geodatabase;

namespace ESRI.ArcGIS.Analyst3D
{
    public interface IRasterSurface
    {
        void PutRaster(IRaster raster, int bandIndex);
    }
}
