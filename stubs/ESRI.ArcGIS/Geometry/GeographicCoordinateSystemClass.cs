// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geometry
{
    /// <summary>A coordinate system in decimal degrees, known by its well-known id.</summary>
    public class GeographicCoordinateSystemClass : CoordinateSystemBase, IGeographicCoordinateSystem
    {
        public GeographicCoordinateSystemClass()
            : this(0)
        {
        }

        public GeographicCoordinateSystemClass(int factoryCode)
            : base(factoryCode, factoryCode == 4326 ? "GCS_WGS_1984" : "GCS_" + factoryCode, -400, -400, 1000000000)
        {
        }

        /// <summary>Geographic coordinates are in degrees.</summary>
        public IAngularUnit CoordinateUnit
        {
            get { return new AngularUnitClass("Degree"); }
        }
    }
}
