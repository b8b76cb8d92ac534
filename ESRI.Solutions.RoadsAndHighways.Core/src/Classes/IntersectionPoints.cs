/*
 * Holds two points, one for the from location and one for the to location.
 */
using ESRI.ArcGIS.Geometry;

namespace ESRI.Solutions.RoadsAndHighways.Core.Classes
{
    public class IntersectionPoints
    {
        public IPoint AtFromPnt;
        public IPoint AtToPnt;
    }
}
