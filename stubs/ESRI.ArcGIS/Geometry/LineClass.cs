// Stand-in for the host application's API (not the real library): only what the parts call.
using System;
using ESRI.ArcGIS.esriSystem;

namespace ESRI.ArcGIS.Geometry
{
    /// <summary>A straight segment between two points.</summary>
    public partial class LineClass : GeometryBase, ILine
    {
        private IPoint _from = new PointClass();
        private IPoint _to = new PointClass();

        public override esriGeometryType GeometryType
        {
            get { return esriGeometryType.esriGeometryLine; }
        }

        public override bool IsEmpty
        {
            get { return _from.IsEmpty || _to.IsEmpty; }
        }

        public IPoint FromPoint
        {
            get { return (IPoint)((IClone)_from).Clone(); }
            set { _from = (IPoint)((IClone)value).Clone(); }
        }

        public IPoint ToPoint
        {
            get { return (IPoint)((IClone)_to).Clone(); }
            set { _to = (IPoint)((IClone)value).Clone(); }
        }

        public double Length
        {
            get { return IsEmpty ? 0 : Math.Sqrt(Math.Pow(_to.X - _from.X, 2) + Math.Pow(_to.Y - _from.Y, 2)); }
        }

        /// <summary>
        /// This stub always answers false, even when both endpoints coincide; in ArcObjects a curve
        /// counts as closed when its from and to points are identical.
        /// </summary>
        public bool IsClosed
        {
            get { return false; }
        }

        public void PutCoords(IPoint from, IPoint to)
        {
            FromPoint = from;
            ToPoint = to;
        }

        public void ReverseOrientation()
        {
            IPoint from = _from;
            _from = _to;
            _to = from;
        }

        public void QueryPointAndDistance(esriSegmentExtension extension, IPoint inPoint, bool asRatio, IPoint outPoint, ref double distanceAlongCurve, ref double distanceFromCurve, ref bool bRightSide)
        {
            QueryPointAndDistance(new[] { new[] { _from, _to } }, inPoint, asRatio, outPoint, ref distanceAlongCurve, ref distanceFromCurve, ref bRightSide);
        }

        public override void SetEmpty()
        {
            _from.SetEmpty();
            _to.SetEmpty();
        }

        public override IClone Clone()
        {
            LineClass copy = new LineClass { SpatialReference = SpatialReference };
            copy.PutCoords(_from, _to);
            return copy;
        }
    }
}
