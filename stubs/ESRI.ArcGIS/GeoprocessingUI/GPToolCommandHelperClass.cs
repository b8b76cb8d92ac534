// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
namespace ESRI.ArcGIS.GeoprocessingUI
{

    /// <summary>
    /// Opens a geoprocessing tool's dialog. The host's tools and dialogs do not run here: the tool is
    /// remembered, and invoking it reports that it did not run.
    /// </summary>
    public class GPToolCommandHelperClass : IGPToolCommandHelper2
    {
        public string ToolboxPath { get; private set; }
        public string ToolName { get; private set; }

        public void SetToolByName(string toolboxPath, string toolName)
        {
            ToolboxPath = toolboxPath;
            ToolName = toolName;
        }

        public void InvokeModal(int parentHWnd, IArray parameterValues, out bool result, out IGPMessages messages)
        {
            result = false;
            messages = new GPMessagesClass();
        }

        public void Invoke(IArray parameterValues)
        {
        }
    }
}
