// Stand-in for the host application's API (not the real library): only what the parts call.
using System;
using ESRI.ArcGIS.Geoprocessing;
namespace ESRI.ArcGIS.Geoprocessor
{

    public class ProgressChangedEventArgs : EventArgs
    {
        public ProgressChangedEventArgs(IGeoProcessorResult result, esriGPProgressChangedType progressChangedType)
        {
            GPResult = result;
            ProgressChangedType = progressChangedType;
        }

        public IGeoProcessorResult GPResult { get; private set; }
        public esriGPProgressChangedType ProgressChangedType { get; private set; }
    }
}
