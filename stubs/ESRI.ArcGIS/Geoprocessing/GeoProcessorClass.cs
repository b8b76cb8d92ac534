// Stand-in for the host application's API (not the real library): only what the parts call.
using System.Collections.Generic;
using ESRI.ArcGIS.esriSystem;

namespace ESRI.ArcGIS.Geoprocessing
{
    /// <summary>
    /// Runs tools by name ("Tool_alias"). The tools belong to the host, which does not run here:
    /// Execute reports the tool as failed by throwing, as the host does for a failing tool.
    /// </summary>
    public class GeoProcessorClass : IGeoProcessor2, IGeoProcessorSettings
    {
        private readonly List<string> _toolboxes = new List<string>();

        public bool OverwriteOutput { get; set; }
        public bool AddOutputsToMap { get; set; } = true;

        public void AddToolbox(string toolbox)
        {
            if (!_toolboxes.Contains(toolbox)) _toolboxes.Add(toolbox);
        }

        public IGeoProcessorResult Execute(string Name, IVariantArray ipValues, ITrackCancel pTrackCancel)
        {
            throw new System.Runtime.InteropServices.COMException("The geoprocessing tool " + Name + " is not available.");
        }
    }
}
