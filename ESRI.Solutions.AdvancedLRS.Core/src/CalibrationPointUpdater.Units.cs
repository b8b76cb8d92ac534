using ESRI.ArcGIS.Geometry;

namespace ESRI.Solutions.AdvancedLRS.Core
{
    public partial class CalibrationPointUpdater
    {
        /// <summary>
        /// The number of linear units of the spatial reference in one meter (3.28084 for feet).
        /// 0 for a spatial reference that has no linear unit (geographic, unknown or none); callers
        /// replace 0 before dividing by it.
        /// </summary>
        public static double GetUnitsPerMeter(ISpatialReference spatialReference)
        {
            var projectedCoordinateSystem = spatialReference as IProjectedCoordinateSystem;
            if (projectedCoordinateSystem == null || projectedCoordinateSystem.CoordinateUnit == null)
                return 0;
            double metersPerUnit = projectedCoordinateSystem.CoordinateUnit.MetersPerUnit;
            return metersPerUnit > 0 ? 1.0 / metersPerUnit : 0;
        }
    }
}
