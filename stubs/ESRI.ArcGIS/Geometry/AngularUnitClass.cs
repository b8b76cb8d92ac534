// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geometry
{
    /// <summary>A unit of angles, known by its name.</summary>
    public class AngularUnitClass : IAngularUnit
    {
        public AngularUnitClass(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
