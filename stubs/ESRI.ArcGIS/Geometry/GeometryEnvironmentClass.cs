// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.esriSystem;

namespace ESRI.ArcGIS.Geometry
{
    /// <summary>Bulk operations on the stand-in's geometries.</summary>
    public class GeometryEnvironmentClass : IGeometryBridge2
    {
        /// <summary>Replaces goingAway segments of the target from the index with the given segments.</summary>
        public void ReplaceSegments(ISegmentCollection target, int index, int goingAway, ref ISegment[] newSegments)
        {
            PolylineClass segments = new PolylineClass();
            foreach (ISegment segment in newSegments)
                segments.AddSegment(segment);
            target.ReplaceSegmentCollection(index, goingAway, segments);
        }

        /// <summary>Makes the x/y pairs the vertices of the polyline or path (one part).</summary>
        public void SetWKSPoints(IPointCollection4 pointCollection, ref WKSPoint[] pointStructures)
        {
            PolylineClass polyline = pointCollection as PolylineClass;
            if (polyline != null)
            {
                polyline.SetWKSPoints(pointStructures);
                return;
            }
            PolycurveView view = pointCollection as PolycurveView;
            if (view == null)
                throw new System.ArgumentException("The stand-in sets points of its own polylines and paths only.");
            view.SetWKSPoints(pointStructures);
        }
    }
}
