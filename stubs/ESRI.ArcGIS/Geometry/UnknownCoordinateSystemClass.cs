// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geometry
{
    /// <summary>
    /// A coordinate system without units or well-known id, with the default high-precision domain
    /// and resolution of such a system.
    /// </summary>
    public class UnknownCoordinateSystemClass : CoordinateSystemBase, IUnknownCoordinateSystem
    {
        public UnknownCoordinateSystemClass()
            : base(0, "Unknown", -450359962737.049, -450359962737.049, 10000)
        {
        }
    }
}
