// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Framework
{
    public class ProgressDialogFactoryClass : IProgressDialogFactory
    {
        public ESRI.ArcGIS.esriSystem.IStepProgressor Create(ESRI.ArcGIS.esriSystem.ITrackCancel trackCancel, int hWnd)
        {
            return new ProgressDialogClass();
        }
    }
}
