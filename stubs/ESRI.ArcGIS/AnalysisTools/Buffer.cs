// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.Geoprocessor;
namespace ESRI.ArcGIS.AnalysisTools
{

    /// <summary>
    /// Creates buffer polygons around the input features.
    /// </summary>
    public class Buffer : IGPProcess
    {
        public object in_features { get; set; }
        public object out_feature_class { get; set; }
        public object buffer_distance_or_field { get; set; }

        public string ToolName { get { return "Buffer"; } }
        public string ToolboxName { get { return "Analysis Tools.tbx"; } }
        public string ToolboxAlias { get { return "analysis"; } }
        public object[] ParameterInfo { get { return new object[] { in_features, out_feature_class, buffer_distance_or_field }; } }
    }
}
