// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.Analyst3D
{
    /// <summary>
    /// A surface over one band of a raster. The stand-in raster holds no cells, so every location
    /// lies off the surface: elevations are NaN and interpolated shapes null, as the host answers
    /// outside a raster's extent.
    /// </summary>
    public class RasterSurfaceClass : IRasterSurface, ISurface
    {
        private IRaster _raster;
        private int _bandIndex;

        public RasterSurfaceClass()
        {
            ZFactor = 1.0;
        }

        public double ZFactor { get; set; }

        public void PutRaster(IRaster raster, int bandIndex)
        {
            _raster = raster;
            _bandIndex = bandIndex;
        }

        public double GetElevation(IPoint point)
        {
            return double.NaN;
        }

        public void InterpolateShapeVertices(IGeometry shape, out IGeometry outShape)
        {
            outShape = null;
        }
    }
}
