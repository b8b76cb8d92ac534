// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
namespace ESRI.ArcGIS.GeoprocessingUI
{

    public interface IGPToolCommandHelper2
    {
        void SetToolByName(string toolboxPath, string toolName);
        void InvokeModal(int parentHWnd, IArray parameterValues, out bool result, out IGPMessages messages);
    }
}
