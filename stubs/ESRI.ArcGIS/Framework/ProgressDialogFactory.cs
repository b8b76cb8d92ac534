// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Framework
{
    public class ProgressDialogFactory : ProgressDialogFactoryClass { }
}
