// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geoprocessing
{
    /// <summary>
    /// The scripting geoprocessor. Its environment settings are the application's: every instance
    /// reads and writes the same values.
    /// </summary>
    public class GpDispatchClass : IGeoProcessorSettings
    {
        private static bool _overwriteOutput;
        private static bool _addOutputsToMap = true;

        public object EnvironmentManager
        {
            get { return this; }
        }

        public bool OverwriteOutput
        {
            get { return _overwriteOutput; }
            set { _overwriteOutput = value; }
        }

        public bool AddOutputsToMap
        {
            get { return _addOutputsToMap; }
            set { _addOutputsToMap = value; }
        }
    }
}
