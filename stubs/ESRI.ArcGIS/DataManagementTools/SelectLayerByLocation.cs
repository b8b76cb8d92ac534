// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.Geoprocessor;
namespace ESRI.ArcGIS.DataManagementTools
{

    /// <summary>
    /// Selects the features of a layer by their spatial relationship to other features.
    /// </summary>
    public class SelectLayerByLocation : IGPProcess
    {
        public object in_layer { get; set; }
        public string overlap_type { get; set; }
        public object select_features { get; set; }
        public string selection_type { get; set; }

        public string ToolName { get { return "SelectLayerByLocation"; } }
        public string ToolboxName { get { return "Data Management Tools.tbx"; } }
        public string ToolboxAlias { get { return "management"; } }
        public object[] ParameterInfo { get { return new object[] { in_layer, overlap_type, select_features, selection_type }; } }
    }
}
