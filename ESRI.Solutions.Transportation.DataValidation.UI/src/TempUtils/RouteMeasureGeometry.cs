/*
 * Holds a route ID, its geometry and any error from locating it; a new instance starts with no
 * error and a point geometry type.
 */
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core;

namespace ESRI.Solutions.Transportation.DataValidation.UI.TempUtils
{
  internal class RouteMeasureGeometry
  {
    public LocatingError LocatingError { get; set; }
    public string RouteId { get; set; }
    public IGeometry Geometry { get; set; }
    public esriGeometryType GeometryType { get; set; }

    public RouteMeasureGeometry()
    {
      LocatingError = LocatingError.None;
      GeometryType = esriGeometryType.esriGeometryPoint;
    }
  }
}
