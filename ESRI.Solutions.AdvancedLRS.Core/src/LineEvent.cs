/*
 * A linear LRS event spans a from-measure and a to-measure along a route, with optional reference
 * events, offsets and a length. Copying goes through Init, which passes control up to
 * LrsEvent.Init and then copies the line-specific fields. GenerateShape places the event on a
 * route polyline and records the locating error. Equality compares the IDs, the measures and the
 * dates exactly, and then the geometry.
 */
using System;
using ESRI.ArcGIS.Geometry;

namespace ESRI.Solutions.AdvancedLRS.Core
{
    public class LineEvent : LrsEvent
    {
        public double? FromMeasure { get; set; }
        public double? ToMeasure { get; set; }
        /// <summary>
        /// This property hides the base Shape with a polyline-typed view. Reading it gives null
        /// whenever the base holds a geometry that is not an IPolyline.
        /// </summary>
        public new IPolyline Shape
        {
            get { return base.Shape as IPolyline; }
            set { base.Shape = value; }
        }
        public string ReferenceFromEventId { get; set; }
        public string ReferenceToEventId { get; set; }
        public double? FromOffset { get; set; }
        public double? ToOffset { get; set; }
        public double? EventLength { get; set; }

        public LineEvent() {}

        public LineEvent(LineEvent original)
        {
            Init(original);
        }
        /// <summary>
        /// The virtual Init passes control to the typed overload. A source that is not a LineEvent
        /// becomes null through the as cast, so it ends in ArgumentNullException.
        /// </summary>
        public override void Init(LrsEvent original)
        {
            Init(original as LineEvent);
        }
        public void Init(LineEvent original)
        {
            if (original == null)
            {
                throw new ArgumentNullException("original");
            }
            // This calls the LrsEvent implementation directly and not the override, so it does not
            // loop back into this class.
            base.Init(original);
            FromMeasure = original.FromMeasure;
            ToMeasure = original.ToMeasure;
            ReferenceFromEventId = original.ReferenceFromEventId;
            ReferenceToEventId = original.ReferenceToEventId;
            FromOffset = original.FromOffset;
            ToOffset = original.ToOffset;
            EventLength = original.EventLength;
        }

        #region Comparison

        public static bool operator ==(LineEvent left, LineEvent right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(LineEvent left, LineEvent right)
        {
            return !Equals(left, right);
        }

        public bool Equals(LineEvent other)
        {
            if (ReferenceEquals(other, null)) return false;
            if (ReferenceEquals(this, other)) return true;
            
            // Unlike CalibrationPoint, this check includes ObjectId and compares the nullable
            // measures exactly, with no tolerance. Any difference in these fields returns false
            // before the geometry is checked.
            if (ObjectId != other.ObjectId
                || EventId != other.EventId
                || RouteId != other.RouteId
                || FromMeasure != other.FromMeasure
                || ToMeasure != other.ToMeasure
                || FromDate != other.FromDate
                || ToDate != other.ToDate
                || LocError != other.LocError
                )
                return false;

            // If both shapes are null the events are equal. If only this shape is null, the
            // relational cast below is null and the result is false.
            if (Shape == null && other.Shape == null)
                return true;

            IMAware leftM = Shape as IMAware;
            IMAware rightM = other.Shape as IMAware;
            if (leftM != null && rightM != null && leftM.MAware && rightM.MAware)
            {
                IPoint leftMPoint = Shape as IPoint;
                IPoint rightMPoint = other.Shape as IPoint;
                if (leftMPoint != null && rightMPoint != null)
                {
                    double leftMValue = leftMPoint.M;
                    double rightMValue = rightMPoint.M;
                    if (!Double.IsNaN(leftMValue) || !Double.IsNaN(rightMValue))
                    {
                        if (leftMValue != rightMValue)
                        {
                            return false;
                        }
                    }
                }
            }

            IRelationalOperator ro = Shape as IRelationalOperator;
            if (ro != null && ro.Equals(other.Shape))
                return true;

            return false;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(obj, null))
                return false;
            if (ReferenceEquals(this, obj))
                return true;

            if (obj.GetType() != typeof(LineEvent))
                return false;

            return Equals((LineEvent)obj);
        }

        /// <summary>
        /// The hash combines with XOR the hashes of fields that Equals compares exactly, plus 1
        /// when a shape is present. ObjectId, LocError and the geometry itself are left out.
        /// </summary>
        public override int GetHashCode()
        {
            return FromMeasure.GetHashCode() ^ ToMeasure.GetHashCode() ^ FromDate.GetHashCode() ^ ToDate.GetHashCode() ^
                   (RouteId != null ? RouteId.GetHashCode() : 0) ^ (EventId != null ? EventId.GetHashCode() : 0) ^ (Shape != null ? 1 : 0);
        }

        #endregion

        /// <summary>
        /// EventGeometry.LocateLineEvent receives the nullable measures and returns both a geometry
        /// and an error. The geometry replaces Shape, and it becomes null if it is not a polyline.
        /// LocError stores the error as text.
        /// </summary>
        public override void GenerateShape(IPolyline routePolyline)
        {
            IGeometry geom;
            LocatingError error;
            EventGeometry.LocateLineEvent(routePolyline, FromMeasure, ToMeasure, out geom, out error);
            Shape = geom as IPolyline;
            LocError = error.ToString();
        }
    }
}
