// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.Geoprocessor;
namespace ESRI.ArcGIS.DataManagementTools
{

    /// <summary>
    /// Copies the features of a layer or feature class to a new feature class.
    /// </summary>
    public class CopyFeatures : IGPProcess
    {
        public object in_features { get; set; }
        public object out_feature_class { get; set; }

        public string ToolName { get { return "CopyFeatures"; } }
        public string ToolboxName { get { return "Data Management Tools.tbx"; } }
        public string ToolboxAlias { get { return "management"; } }
        public string Alias { get { return "management"; } }
        public object[] ParameterInfo { get { return new object[] { in_features, out_feature_class }; } }
    }
}
