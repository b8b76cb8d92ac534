// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.Geoprocessor;
namespace ESRI.ArcGIS.DataManagementTools
{

    /// <summary>
    /// Copies the rows of a table or table view to a new table.
    /// </summary>
    public class CopyRows : IGPProcess
    {
        public object in_rows { get; set; }
        public object out_table { get; set; }

        public string ToolName { get { return "CopyRows"; } }
        public string ToolboxName { get { return "Data Management Tools.tbx"; } }
        public string ToolboxAlias { get { return "management"; } }
        public string Alias { get { return "management"; } }
        public object[] ParameterInfo { get { return new object[] { in_rows, out_table }; } }
    }
}
