// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.Geoprocessor;
namespace ESRI.ArcGIS.DataManagementTools
{

    /// <summary>
    /// Appends the rows of one or more inputs to an existing target.
    /// </summary>
    public class Append : IGPProcess
    {
        public object inputs { get; set; }
        public object target { get; set; }

        public string ToolName { get { return "Append"; } }
        public string ToolboxName { get { return "Data Management Tools.tbx"; } }
        public string ToolboxAlias { get { return "management"; } }
        public string Alias { get { return "management"; } }
        public object[] ParameterInfo { get { return new object[] { inputs, target }; } }
    }
}
