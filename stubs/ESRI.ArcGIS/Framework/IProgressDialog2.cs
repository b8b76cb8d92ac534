// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Framework
{
    public interface IProgressDialog2
    {
        bool CancelEnabled { get; set; }
        string Description { get; set; }
        string Title { get; set; }
        esriProgressAnimationTypes Animation { get; set; }
        void ShowDialog();
        void HideDialog();
    }
}
