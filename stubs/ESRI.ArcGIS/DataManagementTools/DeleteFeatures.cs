// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.Geoprocessor;
namespace ESRI.ArcGIS.DataManagementTools
{

    /// <summary>
    /// Deletes the features of a feature class, or the selected features of a layer.
    /// </summary>
    public class DeleteFeatures : IGPProcess
    {
        public object in_features { get; set; }

        public string ToolName { get { return "DeleteFeatures"; } }
        public string ToolboxName { get { return "Data Management Tools.tbx"; } }
        public string ToolboxAlias { get { return "management"; } }
        public object[] ParameterInfo { get { return new object[] { in_features }; } }
    }
}
