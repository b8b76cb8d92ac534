// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geometry
{
    public interface ISpatialReferenceFactory
    {
        IGeographicCoordinateSystem CreateGeographicCoordinateSystem(int gcsType);
        IProjectedCoordinateSystem CreateProjectedCoordinateSystem(int pcsType);
        IGeoTransformation CreateGeoTransformation(int type);
    }
}
