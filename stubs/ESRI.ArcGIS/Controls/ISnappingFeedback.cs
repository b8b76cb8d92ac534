// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Controls
{
    public interface ISnappingFeedback
    {
        void Initialize(object hook, ISnappingEnvironment snappingEnv, bool drawFeedback);
        void Update(ISnappingResult snapResult, int hDC);
        void Refresh(int hDC);
    }
}
