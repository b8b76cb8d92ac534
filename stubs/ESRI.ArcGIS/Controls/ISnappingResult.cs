// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Controls
{
    public interface ISnappingResult
    {
        ESRI.ArcGIS.Geometry.IPoint Location { get; }
    }
}
