// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geometry
{
    public interface IRelationalOperator
    {
        bool Disjoint(IGeometry other);
        bool Touches(IGeometry other);
        bool Equals(IGeometry other);
        bool Contains(IGeometry other);
        bool Within(IGeometry other);
        bool Crosses(IGeometry other);
        bool Overlaps(IGeometry other);
    }
}
