/*
 * A point LRS event sits at a single measure on a route and carries optional X/Y coordinates, an
 * offset and a reference event. It follows the same Init and GenerateShape pattern as LineEvent.
 */
using System;
using ESRI.ArcGIS.Geometry;

namespace ESRI.Solutions.AdvancedLRS.Core
{
    public class PointEvent : LrsEvent
    {
        public double? Measure { get; set; }
        public new IPoint Shape
        {
            get { return base.Shape as IPoint; }
            set { base.Shape = value; }
        }
        public double? XCoordinate { get; set; }
        public double? YCoordinate { get; set; }
        public double? Offset { get; set; }
        public string ReferenceEventId { get; set; }


        public PointEvent()
        {}

        public PointEvent(PointEvent original)
        {
            Init(original);
        }

        /// <summary>
        /// A source that is not a PointEvent becomes null through the cast and is rejected by the
        /// typed overload with ArgumentNullException.
        /// </summary>
        public override void Init(LrsEvent original)
        {
            Init(original as PointEvent);
        }
        public void Init(PointEvent original)
        {
            if (original == null)
            {
                throw new ArgumentNullException("original");
            }
            base.Init(original);
            Measure = original.Measure;
            XCoordinate = original.XCoordinate;
            YCoordinate = original.YCoordinate;
            Offset = original.Offset;
            ReferenceEventId = original.ReferenceEventId;
        }

        public override void GenerateShape(IPolyline routePolyline)
        {
            IGeometry geom;
            LocatingError error;
            // Measure must have a value, because Measure.Value throws InvalidOperationException
            // when it is null. The located geometry replaces Shape through an IPoint cast, and the
            // error is stored as text in LocError.
            EventGeometry.LocatePointEvent(routePolyline, Measure.Value, out geom, out error);
            Shape = geom as IPoint;
            LocError = error.ToString();
        }
    }
}
