// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geometry
{
    public interface ITopologicalOperator
    {
        bool IsKnownSimple { get; }
        bool IsSimple { get; }
        void Simplify();
        IGeometry Buffer(double distance);
        IGeometry Intersect(IGeometry other, esriGeometryDimension resultDimension);
        IGeometry Union(IGeometry other);
        IGeometry Difference(IGeometry other);
    }
}
