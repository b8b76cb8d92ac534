// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.Geodatabase
{
    public interface IFeature : IObject
    {
        ESRI.ArcGIS.Geometry.IGeometry Shape { get; set; }
        ESRI.ArcGIS.Geometry.IGeometry ShapeCopy { get; }
        esriFeatureType FeatureType { get; }
    }
}
