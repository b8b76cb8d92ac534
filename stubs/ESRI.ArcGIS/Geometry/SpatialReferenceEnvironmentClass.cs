// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geometry
{
    /// <summary>
    /// Creates coordinate systems and transformations from well-known ids. The stand-in has no
    /// catalogue: ids below 5000 (geographic ids lie there, 3857 aside) make geographic systems,
    /// other ids projected ones (metres, over WGS 1984).
    /// </summary>
    public class SpatialReferenceEnvironmentClass : ISpatialReferenceFactory3
    {
        public IGeographicCoordinateSystem CreateGeographicCoordinateSystem(int gcsType)
        {
            return new GeographicCoordinateSystemClass(gcsType);
        }

        public IProjectedCoordinateSystem CreateProjectedCoordinateSystem(int pcsType)
        {
            return new ProjectedCoordinateSystemClass(pcsType);
        }

        public IGeoTransformation CreateGeoTransformation(int type)
        {
            return new GeoTransformationClass(type);
        }

        public ISpatialReference CreateSpatialReference(int srID)
        {
            if (srID > 0 && srID < 5000 && srID != 3857)
                return CreateGeographicCoordinateSystem(srID);
            return CreateProjectedCoordinateSystem(srID);
        }
    }
}
