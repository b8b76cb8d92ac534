// Stand-in for the host application's API (not the real library): only what the parts call.
using System;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;

namespace ESRI.ArcGIS.Geoprocessing
{
    /// <summary>
    /// The environment a tool runs in (what the host hands to a tool's Execute): the environment
    /// settings, found by name, and the geoprocessor settings (overwrite output off by default).
    /// </summary>
    public class GPEnvironmentManagerClass : IGPEnvironmentManager, IGeoProcessorSettings
    {
        private readonly IArray _environments = new ArrayClass();

        public bool OverwriteOutput { get; set; }
        public bool AddOutputsToMap { get; set; }

        /// <summary>The environment settings (IGPEnvironment items); add one to set it.</summary>
        public IArray GetEnvironments()
        {
            return _environments;
        }

        /// <summary>The setting with the given name (case-insensitive), or null when it is not set.</summary>
        public IGPEnvironment FindEnvironment(string name)
        {
            for (int i = 0; i < _environments.Count; i++)
            {
                var environment = _environments.get_Element(i) as IGPEnvironment;
                if (environment != null && string.Equals(environment.Name, name, StringComparison.OrdinalIgnoreCase))
                    return environment;
            }
            return null;
        }
    }
}
