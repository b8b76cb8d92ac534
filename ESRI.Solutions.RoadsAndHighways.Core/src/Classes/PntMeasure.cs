/*
 * Pairs a point with a measure value in plain public fields, without validation.
 */
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geometry;

namespace ESRI.Solutions.RoadsAndHighways.Core.Classes
{
    public class PntMeasure
    {
        public IPoint Pnt;
        public double MeasureValue;
    }
}
