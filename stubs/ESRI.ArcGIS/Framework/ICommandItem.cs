// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Framework
{
    public interface ICommandItem
    {
        ESRI.ArcGIS.SystemUI.ICommand Command { get; }
        string Caption { get; set; }
        string Name { get; }
        void Execute();
        void Refresh();
    }
}
