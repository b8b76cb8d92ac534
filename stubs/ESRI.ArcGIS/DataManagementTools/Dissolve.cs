// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.Geoprocessor;
namespace ESRI.ArcGIS.DataManagementTools
{

    /// <summary>
    /// Aggregates features that share the values of the dissolve fields.
    /// </summary>
    public class Dissolve : IGPProcess
    {
        public object in_features { get; set; }
        public object out_feature_class { get; set; }
        public object dissolve_field { get; set; }

        public string ToolName { get { return "Dissolve"; } }
        public string ToolboxName { get { return "Data Management Tools.tbx"; } }
        public string ToolboxAlias { get { return "management"; } }
        public object[] ParameterInfo { get { return new object[] { in_features, out_feature_class, dissolve_field }; } }
    }
}
