// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.Geoprocessor;
namespace ESRI.ArcGIS.DataManagementTools
{

    /// <summary>
    /// Adds a field to a table.
    /// </summary>
    public class AddField : IGPProcess
    {
        public object in_table { get; set; }
        public string field_name { get; set; }
        public string field_type { get; set; }
        public object field_length { get; set; }

        public string ToolName { get { return "AddField"; } }
        public string ToolboxName { get { return "Data Management Tools.tbx"; } }
        public string ToolboxAlias { get { return "management"; } }
        public object[] ParameterInfo { get { return new object[] { in_table, field_name, field_type, field_length }; } }
    }
}
