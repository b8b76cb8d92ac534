/*
 * Groups a point with its distance and measure value; it has no logic and makes no checks.
 */
using ESRI.ArcGIS.Geometry;

namespace ESRI.Solutions.RoadsAndHighways.Core.Classes
{
    public class MeasureAndPnt
    {
        public double Distance { get; set; }
        public IPoint Point { get; set; }
        public double MValue { get; set; }
    }
}
