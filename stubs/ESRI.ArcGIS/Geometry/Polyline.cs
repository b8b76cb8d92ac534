// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geometry
{
    /// <summary>The polyline coclass's own interface: every PolylineClass is one (callers test "is Polyline").</summary>
    public interface Polyline : IPolyline
    {
    }
}
