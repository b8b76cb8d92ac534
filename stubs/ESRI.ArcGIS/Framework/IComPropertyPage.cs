// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Framework
{
    public interface IComPropertyPage
    {
        int Activate();
        bool Applies(ESRI.ArcGIS.esriSystem.ISet objects);
        void Apply();
        void Cancel();
        void Deactivate();
        int Height { get; }
        int get_HelpContextID(int controlID);
        string HelpFile { get; }
        void Hide();
        bool IsPageDirty { get; }
        IComPropertyPageSite PageSite { set; }
        int Priority { get; set; }
        void SetObjects(ESRI.ArcGIS.esriSystem.ISet objects);
        void Show();
        string Title { get; set; }
        int Width { get; }
    }
}
