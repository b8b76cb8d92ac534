// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Controls
{
    public interface IHookActions
    {
        bool get_ActionSupported(object obj, esriHookActions action);
        void DoAction(object obj, esriHookActions action);
    }
}
