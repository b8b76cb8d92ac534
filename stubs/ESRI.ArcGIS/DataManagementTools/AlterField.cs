// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.Geoprocessor;
namespace ESRI.ArcGIS.DataManagementTools
{

    /// <summary>
    /// Changes the length or nullability of a field of an empty table.
    /// </summary>
    public class AlterField : IGPProcess
    {
        public AlterField()
        {
        }

        public AlterField(object in_table, object field)
        {
            this.in_table = in_table;
            this.field = field;
        }

        public object in_table { get; set; }
        public object field { get; set; }
        public object field_length { get; set; }
        public string field_is_nullable { get; set; }

        public string ToolName { get { return "AlterField"; } }
        public string ToolboxName { get { return "Data Management Tools.tbx"; } }
        public string ToolboxAlias { get { return "management"; } }
        public object[] ParameterInfo { get { return new object[] { in_table, field, field_length, field_is_nullable }; } }
    }
}
