// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Framework
{
    public interface IDockableWindowDef
    {
        string Caption { get; }
        int ChildHWND { get; }
        string Name { get; }
        object UserData { get; }
        void OnCreate(object hook);
    }
}
