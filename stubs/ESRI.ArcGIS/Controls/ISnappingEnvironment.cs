// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Controls
{
    public interface ISnappingEnvironment
    {
        IPointSnapper PointSnapper { get; }
    }
}
