// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geoprocessing
{
    public interface IGeoProcessorResult
    {
        ESRI.ArcGIS.esriSystem.esriJobStatus Status { get; }
        object ReturnValue { get; }
        int MessageCount { get; }
        string GetMessage(int index);
    }
}
