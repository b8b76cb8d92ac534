using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;

namespace ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods
{
    public static class PointExtensionMethods
    {
        public static bool TouchesPoint(this IPoint firstPoint, IPoint secondPoint)
        {
            // Null or empty points never touch. Otherwise any spatial contact counts, not just the
            // strict Touches relation.
            if (firstPoint.IsNullOrEmpty() || secondPoint.IsNullOrEmpty())
                return false;

            return !((IRelationalOperator)firstPoint).Disjoint(secondPoint);
        }

        public static bool TouchesPolyline(this IPoint point, IPolyline polyline, double searchTolerance)
        {
            if (point.IsNullOrEmpty() || polyline.IsNullOrEmpty())
                return false;

            var relOp = (IRelationalOperator)polyline;

            // The point's envelope is expanded by the tolerance in each direction, so a line
            // within that distance along x or y counts as touching.
            var searchEnvelope = point.Envelope;
            searchEnvelope.Expand(searchTolerance, searchTolerance, false);

            return !relOp.Disjoint(searchEnvelope);
        }

        public static bool TouchesPolylineAtEndPoint(this IPoint point, IPolyline polyline, double searchTolerance)
        {
            if (point.IsNullOrEmpty() || polyline.IsNullOrEmpty())
                return false;

            var relOp = (IRelationalOperator)polyline;

            // The point's envelope is expanded by the tolerance, so an end point of the line within
            // that distance along x or y counts as touching, as does an exact Touches on the point.
            var searchEnvelope = point.Envelope;
            searchEnvelope.Expand(searchTolerance, searchTolerance, false);
            var envRelOp = (IRelationalOperator)searchEnvelope;

            return relOp.Touches(point) || !envRelOp.Disjoint(polyline.FromPoint) || !envRelOp.Disjoint(polyline.ToPoint);
        }

        internal static bool DuplicateExists(this IPoint point, IFeatureClass pointFeatureClass, string whereClause = null, double searchTolerance = 0)
        {
            // With the default tolerance of 0, the point itself is used as the search shape.
            var bufferPoint = searchTolerance > 0 ? ((ITopologicalOperator)point).Buffer(searchTolerance) : (IGeometry)point;

            ISpatialFilter sf = new SpatialFilterClass();
            sf.Geometry = bufferPoint;
            sf.WhereClause = whereClause;
            sf.SpatialRel = esriSpatialRelEnum.esriSpatialRelIntersects;

            // An ID-set selection is used to count matches without fetching features. A null where
            // clause filters on geometry only.
            return pointFeatureClass.Select(sf, esriSelectionType.esriSelectionTypeIDSet, esriSelectionOption.esriSelectionOptionNormal, null).Count > 0;
        }
    }
}
