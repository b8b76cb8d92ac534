// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.Display;
namespace ESRI.ArcGIS.ArcMapUI
{

    public interface IMxApplication
    {
        IAppDisplay Display { get; }
    }
}
