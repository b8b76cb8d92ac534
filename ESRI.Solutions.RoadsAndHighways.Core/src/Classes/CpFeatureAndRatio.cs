/*
 * Couples a calibration point feature with its ratio along a line, with no behaviour of its own.
 */
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.RoadsAndHighways.Core.Helpers;
using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.RoadsAndHighways.Core.ExtensionMethods.ArcGIS;
using NLog;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geometry;

namespace ESRI.Solutions.RoadsAndHighways.Core.Classes
{
    public class CpFeatureAndRatio
    {
        /// <summary>
        /// Not checked here; any double, including one outside 0 to 1, is stored as given.
        /// </summary>
        public double DistanceAlongRatio { get; set; }
        public IFeature CpFeature { get; set; }
    }
}
