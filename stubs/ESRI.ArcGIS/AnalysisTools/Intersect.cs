// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.Geoprocessor;
namespace ESRI.ArcGIS.AnalysisTools
{

    /// <summary>
    /// Intersects input features.
    /// </summary>
    public class Intersect : IGPProcess
    {
        public object in_features { get; set; }
        public object out_feature_class { get; set; }
        public string join_attributes { get; set; }
        public object cluster_tolerance { get; set; }
        public string output_type { get; set; }

        public string ToolName { get { return "Intersect"; } }
        public string ToolboxName { get { return "Analysis Tools.tbx"; } }
        public string ToolboxAlias { get { return "analysis"; } }
        public object[] ParameterInfo { get { return new object[] { in_features, out_feature_class, join_attributes, cluster_tolerance, output_type }; } }
    }
}
