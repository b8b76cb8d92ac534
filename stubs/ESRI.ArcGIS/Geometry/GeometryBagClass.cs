// Stand-in for the host application's API (not the real library): only what the parts call.
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.esriSystem;

namespace ESRI.ArcGIS.Geometry
{
    /// <summary>A list of geometries of any kind; it also enumerates them.</summary>
    public class GeometryBagClass : GeometryBase, IGeometryCollection, IEnumGeometry
    {
        private readonly List<IGeometry> _geometries = new List<IGeometry>();
        private int _next;

        public override esriGeometryType GeometryType
        {
            get { return esriGeometryType.esriGeometryBag; }
        }

        public override bool IsEmpty
        {
            get { return _geometries.Count == 0; }
        }

        public override void SetEmpty()
        {
            _geometries.Clear();
        }

        public override IEnvelope Envelope
        {
            get
            {
                EnvelopeClass envelope = new EnvelopeClass { SpatialReference = SpatialReference };
                foreach (IGeometry geometry in _geometries.Where(g => !g.IsEmpty))
                    envelope.Union(geometry.Envelope);
                return envelope;
            }
        }

        public int GeometryCount
        {
            get { return _geometries.Count; }
        }

        public IGeometry get_Geometry(int index)
        {
            return _geometries[index];
        }

        public IndexedProperty<int, IGeometry> Geometry
        {
            get { return new IndexedProperty<int, IGeometry>(get_Geometry); }
        }

        public void AddGeometry(IGeometry inGeometry, ref object before, ref object after)
        {
            AddGeometry(inGeometry, before, after);
        }

        public void AddGeometry(IGeometry inGeometry, object before = null, object after = null)
        {
            int index = before is int ? (int)before : after is int ? (int)after + 1 : _geometries.Count;
            _geometries.Insert(index, inGeometry);
        }

        public void AddGeometryCollection(IGeometryCollection newGeometries)
        {
            for (int i = 0; i < newGeometries.GeometryCount; i++)
                _geometries.Add(newGeometries.get_Geometry(i));
        }

        public void InsertGeometries(int index, int count, IGeometry newGeometries)
        {
            // The count argument is ignored and only the one geometry passed is inserted, whereas
            // ArcObjects reads count geometries from the array this argument starts.
            _geometries.Insert(index, newGeometries);
        }

        public void RemoveGeometries(int index, int count)
        {
            _geometries.RemoveRange(index, count);
        }

        /// <summary>
        /// An empty body, unlike ArcObjects, where this call marks parts edited in place; here the
        /// envelope is recomputed on each read anyway.
        /// </summary>
        public void GeometriesChanged()
        {
        }

        public int Count
        {
            get { return _geometries.Count; }
        }

        public IGeometry Next()
        {
            return _next < _geometries.Count ? _geometries[_next++] : null;
        }

        public void Reset()
        {
            _next = 0;
        }

        public override IClone Clone()
        {
            GeometryBagClass copy = new GeometryBagClass { SpatialReference = SpatialReference };
            foreach (IGeometry geometry in _geometries)
                copy._geometries.Add((IGeometry)((IClone)geometry).Clone());
            return copy;
        }
    }
}
