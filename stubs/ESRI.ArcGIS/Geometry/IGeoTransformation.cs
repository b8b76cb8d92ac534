// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geometry
{
    public interface IGeoTransformation
    {
        string Name { get; }
        void GetSpatialReferences(out ISpatialReference fromSpatialReference, out ISpatialReference toSpatialReference);
    }
}
