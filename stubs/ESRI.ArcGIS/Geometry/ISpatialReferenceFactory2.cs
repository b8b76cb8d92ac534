// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geometry
{
    public interface ISpatialReferenceFactory2 : ISpatialReferenceFactory
    {
        ISpatialReference CreateSpatialReference(int srID);
    }
}
