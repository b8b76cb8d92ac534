/*
 * Records how the from and to ends of the first and last lines of a source geometry touch,
 * together with start and end points and their partner points. The constructor sets all four
 * touching states to Unknown, so an end that was never examined stays marked as such; the points
 * start null and AllOthersTouching starts false.
 */
using System;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.RoadsAndHighways.Core.ExtensionMethods.ArcGIS;
using ESRI.Solutions.RoadsAndHighways.Core.Helpers;
using ESRI.ArcGIS.Geometry;
using NLog;

namespace ESRI.Solutions.RoadsAndHighways.Core.Classes
{
    public class SourceGeoStartAndEnd
    {
        public FromOrToTouching FirstLineFromPt;
        public FromOrToTouching FirstLineToPt;
        public FromOrToTouching LastLineFromPt;
        public FromOrToTouching LastLineToPt;
        public IPoint StartPt;
        public IPoint EndPt;
        public IPoint StartPtPartner;
        public IPoint EndPtPartner;
        public Boolean AllOthersTouching;

        public SourceGeoStartAndEnd()
        {
            FirstLineFromPt = FromOrToTouching.Unknown;
            FirstLineToPt = FromOrToTouching.Unknown;
            LastLineFromPt = FromOrToTouching.Unknown;
            LastLineToPt = FromOrToTouching.Unknown;
        }
    }
}
