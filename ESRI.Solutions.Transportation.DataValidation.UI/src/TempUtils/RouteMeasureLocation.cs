/*
 * Carries a route ID, nullable single and from/to measures, and a geometry with its type,
 * describing a location along a route.
 */
using ESRI.ArcGIS.Geometry;

namespace ESRI.Solutions.Transportation.DataValidation.UI.TempUtils
{
    internal class RouteMeasureLocation
    {
        #region Properties

        public string RouteId { get; set; }
        public double? Measure { get; set; }
        public double? FromMeasure { get; set; }
        public double? ToMeasure { get; set; }
        public IGeometry Geometry { get; set; }
        public esriGeometryType GeometryType { get; set; }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// GeometryType defaults to point until a caller sets it, while Geometry itself stays null.
        /// </summary>
        public RouteMeasureLocation()
        {
            this.GeometryType = esriGeometryType.esriGeometryPoint;
        }

        #endregion Constructors
    }
}
