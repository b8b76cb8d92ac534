// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geometry
{
    /// <summary>A unit of length, given by how many metres one unit is.</summary>
    public class LinearUnitClass : ILinearUnit
    {
        public LinearUnitClass()
            : this(9001, "Meter", 1)
        {
        }

        public LinearUnitClass(int factoryCode, string name, double metersPerUnit)
        {
            FactoryCode = factoryCode;
            Name = name;
            MetersPerUnit = metersPerUnit;
        }

        public string Name { get; private set; }
        public int FactoryCode { get; private set; }
        public double MetersPerUnit { get; private set; }
    }
}
