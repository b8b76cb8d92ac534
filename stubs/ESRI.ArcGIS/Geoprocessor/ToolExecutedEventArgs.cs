// Stand-in for the host application's API (not the real library): only what the parts call.
using System;
using ESRI.ArcGIS.Geoprocessing;
namespace ESRI.ArcGIS.Geoprocessor
{

    public class ToolExecutedEventArgs : EventArgs
    {
        public ToolExecutedEventArgs(IGeoProcessorResult result)
        {
            GPResult = result;
        }

        public IGeoProcessorResult GPResult { get; private set; }
    }
}
