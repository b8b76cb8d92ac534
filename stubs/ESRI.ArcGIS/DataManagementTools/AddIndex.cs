// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.Geoprocessor;
namespace ESRI.ArcGIS.DataManagementTools
{

    /// <summary>
    /// Adds an attribute index to a table.
    /// </summary>
    public class AddIndex : IGPProcess
    {
        public object in_table { get; set; }
        public object fields { get; set; }
        public string index_name { get; set; }

        public string ToolName { get { return "AddIndex"; } }
        public string ToolboxName { get { return "Data Management Tools.tbx"; } }
        public string ToolboxAlias { get { return "management"; } }
        public object[] ParameterInfo { get { return new object[] { in_table, fields, index_name }; } }
    }
}
