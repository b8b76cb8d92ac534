// Stand-in for the host application's API (not the real library): only what the parts call.
using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.esriSystem;

namespace ESRI.ArcGIS.Geometry
{
    /// <summary>A set of points; as a geometry collection its geometries are the points.</summary>
    public class MultipointClass : GeometryBase, IPointCollection, IGeometryCollection, IMAware, IZAware
    {
        private readonly List<IPoint> _points = new List<IPoint>();

        public override esriGeometryType GeometryType
        {
            get { return esriGeometryType.esriGeometryMultipoint; }
        }

        public override bool IsEmpty
        {
            get { return _points.Count == 0; }
        }

        public override void SetEmpty()
        {
            _points.Clear();
        }

        internal IList<IPoint> Points
        {
            get { return _points; }
        }

        public int PointCount
        {
            get { return _points.Count; }
        }

        public IPoint get_Point(int index)
        {
            return CurveMath.Copy(_points[index]);
        }

        public IndexedProperty<int, IPoint> Point
        {
            get { return new IndexedProperty<int, IPoint>(get_Point, UpdatePoint); }
        }

        public void UpdatePoint(int index, IPoint inPoint)
        {
            _points[index] = CurveMath.Copy(inPoint);
        }

        public void AddPoint(IPoint inPoint, ref object before, ref object after)
        {
            int index = before is int ? (int)before : after is int ? (int)after + 1 : _points.Count;
            _points.Insert(index, CurveMath.Copy(inPoint));
            if (SpatialReference == null)
                SpatialReference = inPoint.SpatialReference;
        }

        public void QueryPoint(int index, IPoint outPoint)
        {
            CurveMath.CopyCoords(_points[index], outPoint);
        }

        public void RemovePoints(int index, int count)
        {
            _points.RemoveRange(index, count);
        }

        public void ReplacePoints(int index, int comingIn, int goingAway, ref IPoint newPoints)
        {
            // ArcObjects reads comingIn points from the array that newPoints starts. This stub
            // takes at most one point and throws for more.
            if (comingIn > 1)
                throw new NotSupportedException("The stand-in replaces with one point at a time.");
            _points.RemoveRange(index, goingAway);
            if (comingIn == 1)
                _points.Insert(index, CurveMath.Copy(newPoints));
        }

        public IEnumVertex EnumVertices
        {
            get { return new EnumVertexClass(_points.Select(p => new List<IPoint> { p })); }
        }

        public int GeometryCount
        {
            get { return _points.Count; }
        }

        public IGeometry get_Geometry(int index)
        {
            return get_Point(index);
        }

        public IndexedProperty<int, IGeometry> Geometry
        {
            get { return new IndexedProperty<int, IGeometry>(get_Geometry); }
        }

        public void AddGeometry(IGeometry inGeometry, ref object before, ref object after)
        {
            AddPoint((IPoint)inGeometry, ref before, ref after);
        }

        public void AddGeometry(IGeometry inGeometry, object before = null, object after = null)
        {
            AddPoint((IPoint)inGeometry, ref before, ref after);
        }

        public void AddGeometryCollection(IGeometryCollection newGeometries)
        {
            for (int i = 0; i < newGeometries.GeometryCount; i++)
                AddGeometry(newGeometries.get_Geometry(i));
        }

        public void InsertGeometries(int index, int count, IGeometry newGeometries)
        {
            // count is ignored here: only the one geometry passed is inserted as a point.
            // ArcObjects reads count geometries from the array that newGeometries starts.
            _points.Insert(index, CurveMath.Copy((IPoint)newGeometries));
        }

        public void RemoveGeometries(int index, int count)
        {
            _points.RemoveRange(index, count);
        }

        public void GeometriesChanged()
        {
        }

        public bool MAware { get; set; }

        public bool MSimple
        {
            get { return MAware && _points.Count > 0 && _points.All(p => !double.IsNaN(p.M)); }
        }

        public void DropMs()
        {
            foreach (IPoint point in _points)
                point.M = double.NaN;
        }

        public bool ZAware { get; set; }

        public bool ZSimple
        {
            get { return ZAware && _points.Count > 0 && _points.All(p => !double.IsNaN(p.Z)); }
        }

        public void DropZs()
        {
            foreach (IPoint point in _points)
                point.Z = double.NaN;
        }

        public override IClone Clone()
        {
            MultipointClass copy = new MultipointClass { SpatialReference = SpatialReference, MAware = MAware, ZAware = ZAware };
            foreach (IPoint point in _points)
                copy._points.Add(CurveMath.Copy(point));
            return copy;
        }
    }
}
