// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geometry
{
    /// <summary>
    /// A planar coordinate system known by its well-known id, over a geographic one. Without a
    /// projection catalogue its unit is the metre and its geographic system WGS 1984, unless given.
    /// </summary>
    public class ProjectedCoordinateSystemClass : CoordinateSystemBase, IProjectedCoordinateSystem
    {
        public ProjectedCoordinateSystemClass()
            : this(0)
        {
        }

        public ProjectedCoordinateSystemClass(int factoryCode)
            : this(factoryCode, new LinearUnitClass(), new GeographicCoordinateSystemClass(4326))
        {
        }

        public ProjectedCoordinateSystemClass(int factoryCode, ILinearUnit coordinateUnit, IGeographicCoordinateSystem geographicCoordinateSystem)
            : base(factoryCode, "PCS_" + factoryCode, -5120900, -9998100, 10000)
        {
            CoordinateUnit = coordinateUnit;
            GeographicCoordinateSystem = geographicCoordinateSystem;
        }

        public ILinearUnit CoordinateUnit { get; private set; }
        public IGeographicCoordinateSystem GeographicCoordinateSystem { get; private set; }
    }
}
