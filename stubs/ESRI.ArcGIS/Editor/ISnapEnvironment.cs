// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Editor
{
    public interface ISnapEnvironment
    {
        bool SnapPoint(ESRI.ArcGIS.Geometry.IPoint point);
    }
}
