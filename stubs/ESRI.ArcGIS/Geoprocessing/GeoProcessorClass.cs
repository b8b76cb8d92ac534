// Stand-in for the host application's API (not the real library): only what the parts call.
using System.Collections.Generic;
using ESRI.ArcGIS.esriSystem;

namespace ESRI.ArcGIS.Geoprocessing
{
    /// <summary>
    /// Runs tools by name ("Tool_alias"). The tools belong to the host, which does not run here:
    /// the few data-management tools the parts run are done on the stand-in geodatabase; for any
    /// other tool Execute reports it as failed by throwing, as the host does for a failing tool.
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
            return ManagementTools.Execute(Name, System.Linq.Enumerable.ToList(System.Linq.Enumerable.Select(System.Linq.Enumerable.Range(0, ipValues.Count), ipValues.get_Element)), OverwriteOutput);
        }
    }
}
