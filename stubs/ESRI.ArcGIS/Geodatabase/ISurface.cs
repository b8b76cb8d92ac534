// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.Geodatabase
{
    public interface ISurface
    {
        double ZFactor { get; set; }
        /// <summary>NaN where the surface has no value.</summary>
        double GetElevation(IPoint point);
        /// <summary>A copy of the shape with Z taken from the surface at each vertex; null where the shape lies off the surface.</summary>
        void InterpolateShapeVertices(IGeometry shape, out IGeometry outShape);
    }
}
