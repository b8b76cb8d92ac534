// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geometry
{
    public interface IGeometry2 : IGeometry
    {
        void ProjectEx(ISpatialReference newReferenceSystem, esriTransformDirection direction, IGeoTransformation geoTransformation, bool bAngularDensify, double maxSegmentLength, double maxDeviation);
    }
}
