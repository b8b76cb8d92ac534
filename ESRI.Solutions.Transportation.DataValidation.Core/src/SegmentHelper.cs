/*
 * Holds a measure range from FromM to ToM, with an optional event id and a single segment, a
 * segment collection or neither. It also orders these ranges by their starting measure. The
 * constructor used decides which of Segment and SegmentCollection is set.
 */
using System;
using System.Collections.Generic;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.esriSystem;

namespace ESRI.Solutions.Transportation.DataValidation.Core
{
	public class SegmentHelper
	{
		public ISegment Segment { get; set; }
		public ISegmentCollection SegmentCollection { get; set; }
		public double FromM { get; set; }
		public double ToM { get; set; }
		public string EventId { get; set; }

		public SegmentHelper(double fromM, double toM)
		{
			this.FromM = fromM;
			this.ToM = toM;
			this.Segment = null;
			this.SegmentCollection = null;
		}
		public SegmentHelper(string eventId, double fromM, double toM)
		{
			this.EventId = eventId;
			this.FromM = fromM;
			this.ToM = toM;
			this.Segment = null;
			this.SegmentCollection = null;
		}

		public SegmentHelper(ISegment segment, double fromM, double toM)
		{
			this.Segment = segment;
			this.FromM = fromM;
			this.ToM = toM;

			object missing = Type.Missing;
			// The segment is wrapped in a new polyline that takes its spatial reference, and a
			// clone is added so the caller's segment is not put into it. A null segment still gets
			// an empty polyline.
			this.SegmentCollection = new PolylineClass();
			if (segment != null)
			{
				(this.SegmentCollection as IPolyline).SpatialReference = segment.SpatialReference;
				this.SegmentCollection.AddSegment((ISegment)(segment as IClone).Clone(), ref missing, ref missing);
			}
		}

		public SegmentHelper(ISegmentCollection segmentCollection, double fromM, double toM)
		{
			this.SegmentCollection = segmentCollection;
			this.FromM = fromM;
			this.ToM = toM;
			this.Segment = null;
		}
	}

	public class SegmentComparer : IComparer<SegmentHelper>
	{
		#region IComparer<SegmentHelper> Members

		public int Compare(SegmentHelper x, SegmentHelper y)
		{
			double xFromM = double.NaN;
			if(x != null)
			{
				xFromM = x.FromM;
			}
			double yFromM = double.NaN;
			if (y != null)
			{
				yFromM = y.FromM;
			}
			if (x == null && y == null)
			{
				return 0;
			}

			// Sorts ascending by FromM. A null item gets NaN, and Double.CompareTo ranks NaN below
			// every number, so nulls sort first and two nulls compare equal.
			return xFromM.CompareTo(yFromM);
		}

		#endregion
	}
}
