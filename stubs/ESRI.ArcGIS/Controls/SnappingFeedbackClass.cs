// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Controls
{
    public class SnappingFeedbackClass : ISnappingFeedback
    {
        public void Initialize(object hook, ISnappingEnvironment snappingEnv, bool drawFeedback) { Hook = hook; SnappingEnvironment = snappingEnv; DrawFeedback = drawFeedback; }
        public void Update(ISnappingResult snapResult, int hDC) { LastResult = snapResult; }
        public void Refresh(int hDC) { }
        public ISnappingResult LastResult { get; private set; }
        public object Hook { get; private set; }
        public ISnappingEnvironment SnappingEnvironment { get; private set; }
        public bool DrawFeedback { get; private set; }
    }
}
