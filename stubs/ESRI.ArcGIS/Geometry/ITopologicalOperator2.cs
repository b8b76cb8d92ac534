// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geometry
{
    public interface ITopologicalOperator2 : ITopologicalOperator
    {
        new bool IsKnownSimple { get; set; }
        void ConstructUnion(IEnumGeometry geometries);
    }
}
