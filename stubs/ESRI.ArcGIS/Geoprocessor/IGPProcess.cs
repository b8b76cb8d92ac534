// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geoprocessor
{
    /// <summary>
    /// A geoprocessing tool with its parameter values.
    /// </summary>
    public interface IGPProcess
    {
        string ToolName { get; }
        string ToolboxName { get; }
        string ToolboxAlias { get; }
        object[] ParameterInfo { get; }
    }
}
