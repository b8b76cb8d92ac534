// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.Geometry;
namespace ESRI.ArcGIS.Geodatabase
{

    public interface IFeatureChanges
    {
        bool ShapeChanged { get; }
        IGeometry OriginalShape { get; }
    }
}
