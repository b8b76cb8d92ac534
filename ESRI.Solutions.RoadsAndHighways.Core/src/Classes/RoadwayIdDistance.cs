/*
 * Pairs a roadway id with a distance and has no logic of its own.
 */
using System;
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
    public class RoadwayIdDistance
    {
        /// <summary>
        /// Holds Guid.Empty until assigned; nothing here fixes the unit or sign of Distance, so the
        /// code that fills it decides.
        /// </summary>
        public Guid RoadwayId { get; set; }
        public double Distance { get; set; }
    }
}
