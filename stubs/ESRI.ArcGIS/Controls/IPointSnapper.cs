// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.Controls
{
    public interface IPointSnapper
    {
        ISnappingResult Snap(IPoint point);
    }
}
