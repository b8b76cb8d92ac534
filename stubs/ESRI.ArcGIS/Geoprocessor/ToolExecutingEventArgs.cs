// Stand-in for the host application's API (not the real library): only what the parts call.
using System;
using ESRI.ArcGIS.Geoprocessing;
namespace ESRI.ArcGIS.Geoprocessor
{

    public class ToolExecutingEventArgs : EventArgs
    {
        public ToolExecutingEventArgs(IGeoProcessorResult result)
        {
            GPResult = result;
        }

        public IGeoProcessorResult GPResult { get; private set; }
    }
}
