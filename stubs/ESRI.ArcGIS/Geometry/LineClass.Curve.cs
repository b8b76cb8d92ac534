// Stand-in for the host application's API (not the real library): only what the parts call.
using System.Collections.Generic;

namespace ESRI.ArcGIS.Geometry
{
    /// <summary>Locating along a line and the line's place in a polyline (through shared vertices).</summary>
    public partial class LineClass : ICurve3D, IHitTest
    {
        public LineClass()
        {
        }
        /// <summary>A segment of a polyline: it shares the polyline's two vertex objects.</summary>
        internal LineClass(IPoint from, IPoint to)
        {
            _from = from;
            _to = to;
        }

        /// <summary>The line as a one-part polyline sharing its two vertices.</summary>
        private PolylineClass AsPolyline()
        {
            return PolylineClass.Over(new List<IPoint> { _from, _to }, SpatialReference);
        }

        public void QueryPoint(esriSegmentExtension extension, double distanceAlongCurve, bool asRatio, IPoint outPoint)
        {
            AsPolyline().QueryPoint(extension, distanceAlongCurve, asRatio, outPoint);
        }

        public void QueryFromPoint(IPoint from)
        {
            CurveMath.CopyCoords(_from, from);
        }

        public void QueryToPoint(IPoint to)
        {
            CurveMath.CopyCoords(_to, to);
        }

        /// <summary>The piece of the line between the two distances, as a new line.</summary>
        public void GetSubcurve(double fromDistance, double toDistance, bool asRatio, out ICurve outSubcurve)
        {
            ICurve piece;
            AsPolyline().GetSubcurve(fromDistance, toDistance, asRatio, out piece);
            LineClass line = new LineClass { SpatialReference = SpatialReference };
            if (!piece.IsEmpty)
                line.PutCoords(piece.FromPoint, piece.ToPoint);
            outSubcurve = line;
        }

        /// <summary>Sets the measures of the two vertices (on the polyline too, for a polyline's segment).</summary>
        public void PutVertexAttributes(esriGeometryAttributes attributeType, double fromValue, double toValue)
        {
            _from.M = fromValue;
            _to.M = toValue;
        }

        public double Length3D
        {
            get { return IsEmpty ? 0 : CurveMath.Distance3D(_from, _to); }
        }

        public void QueryPoint3D(esriSegmentExtension extension, double distanceAlongCurve, bool asRatio, IPoint outPoint)
        {
            AsPolyline().QueryPoint3D(extension, distanceAlongCurve, asRatio, outPoint);
        }

        public void QueryPointAndDistance3D(esriSegmentExtension extension, IPoint inPoint, bool asRatio, IPoint outPoint, ref double distanceAlongCurve, ref double distanceFromCurve)
        {
            AsPolyline().QueryPointAndDistance3D(extension, inPoint, asRatio, outPoint, ref distanceAlongCurve, ref distanceFromCurve);
        }

        public bool HitTest(IPoint queryPoint, double searchRadius, esriGeometryHitPartType geometryPart, IPoint hitPoint, ref double hitDistance, ref int hitPartIndex, ref int hitSegmentIndex, ref bool bRightSide)
        {
            return AsPolyline().HitTest(queryPoint, searchRadius, geometryPart, hitPoint, ref hitDistance, ref hitPartIndex, ref hitSegmentIndex, ref bRightSide);
        }

        public override IPoint ReturnNearestPoint(IPoint inPoint, esriSegmentExtension extension)
        {
            return AsPolyline().ReturnNearestPoint(inPoint, extension);
        }
    }
}
