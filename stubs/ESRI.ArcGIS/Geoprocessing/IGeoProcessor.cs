// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.esriSystem;

namespace ESRI.ArcGIS.Geoprocessing
{
    public interface IGeoProcessor
    {
        bool OverwriteOutput { get; set; }
        bool AddOutputsToMap { get; set; }
        void AddToolbox(string toolbox);
        IGeoProcessorResult Execute(string Name, IVariantArray ipValues, ITrackCancel pTrackCancel);
    }
}
