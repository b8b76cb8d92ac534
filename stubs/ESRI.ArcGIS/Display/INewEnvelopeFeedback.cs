// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Display
{
    public interface INewEnvelopeFeedback
    {
        IScreenDisplay Display { get; set; }
        void Start(ESRI.ArcGIS.Geometry.IPoint point);
        void MoveTo(ESRI.ArcGIS.Geometry.IPoint point);
        ESRI.ArcGIS.Geometry.IEnvelope Stop();
    }
}
