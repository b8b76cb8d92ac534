using System;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geodatabase;

namespace ESRI.Solutions.AdvancedLRS.Core.EventRelocation
{
	/// <summary>
	/// Represents a tabular record for measurements on a Route Feature.
	/// </summary>
	/// <remarks>
	/// This object is used to read and manipulate an event (or "linear reference method") <see cref="IRow"/>.
	/// This class is specifically designed to manage temporal events (by checking for <see cref="FromDate"/> and <see cref="ToDate"/>).  
	/// This object depends on having a link back to a <see cref="IRow"/> because it is recommended to use <see cref="ICursor.InsertRow"/> when storing data for a large number of inserts.
	/// Using this method is much more efficient when loading tabular data vs. using <see cref="EventRecord"/>
	///</remarks>
	internal class EventRecord
	{
		public int OID;
		public string EventId;
		public string RouteId;
		public DateTime? FromDate;
		public DateTime? ToDate;
		public double FromMeasure;
		public double ToMeasure;
		public int? FromReferentMethod;
		public int? ToReferentMethod;
		public string FromReferentLocation;
		public string ToReferentLocation;
		public string FromReferentOffset;
		public string ToReferentOffset;
		public string OriginalRouteId;
		public DateTime? OriginalFromDate;
		public DateTime? OriginalToDate;
		public double OriginalFromMeasure;
		public double OriginalToMeasure;
		/// <summary>
		/// Only ever set true through the property, so once any step asks for a new shape, later
		/// steps cannot cancel it.
		/// </summary>
		private bool _needsShapeUpdate;
		public bool NeedsShapeUpdate
		{
			get { return _needsShapeUpdate; }
			set { if (value) _needsShapeUpdate = value; }
		}
		public bool NeedsLocErrorUpdate = true;
		public bool IsPointEvent;
		public bool AreOriginalMeasuresSwapped;
		public bool IsOriginalGeometryReversed;
		public bool FromMeasureRelocated;
		public bool ToMeasureRelocated;
		public IGeometry Shape;
		public LocatingError LocError;
		internal IRow BackingRow { get; private set; }
		private EventRecordContext _context;

		/// <summary>
		/// Default Constructor that initializes database fields for event and pulls the OID directly from the backing row.
		/// </summary>
		/// <param name="context"></param>
		/// <param name="backingRow">An <see cref="IRow"/> which maps directly to the event table/feature class.</param>
		public EventRecord(EventRecordContext context, IRow backingRow = null)
		{
			if (context == null)
				throw new ArgumentNullException("context");
			_context = context;
			BackingRow = backingRow;
			// Records without a backing row, or a row without an OID, get -1, which marks them as
			// not yet stored.
			OID = (backingRow != null && backingRow.HasOID) ? backingRow.OID : -1;
		}

		/// <summary>
		/// Makes a copy of an <see cref="EventRecord"/> using the same underlying values as the original, except the OID is negative.
		/// </summary>
		/// <returns>A new <see cref="EventRecord"/>.</returns>
		public EventRecord Copy()
		{
			var eventRecord = new EventRecord(_context, BackingRow);
			// Every copy is queued on the shared context, so making a copy always means an insert
			// unless the queue is dropped.
			_context.RegisterNewRecord(eventRecord);
			// The copy shares the backing row for field layout but takes -1 as OID, so it is
			// inserted rather than updating the source row; callers that need the source OID set
			// it back afterwards.
			eventRecord.OID = -1;
			eventRecord.EventId = EventId;
			eventRecord.RouteId = RouteId;
			eventRecord.FromDate = FromDate;
			eventRecord.ToDate = ToDate;
			eventRecord.FromMeasure = FromMeasure;
			eventRecord.ToMeasure = ToMeasure;
			eventRecord.FromReferentMethod = FromReferentMethod;
			eventRecord.ToReferentMethod = ToReferentMethod;
			eventRecord.FromReferentLocation = FromReferentLocation;
			eventRecord.ToReferentLocation = ToReferentLocation;
			eventRecord.FromReferentOffset = FromReferentOffset;
			eventRecord.ToReferentOffset = ToReferentOffset;
			eventRecord.OriginalRouteId = OriginalRouteId;
			eventRecord.OriginalFromDate = OriginalFromDate;
			eventRecord.OriginalToDate = OriginalToDate;
			eventRecord.OriginalFromMeasure = OriginalFromMeasure;
			eventRecord.OriginalToMeasure = OriginalToMeasure;
			eventRecord.IsPointEvent = IsPointEvent;
			eventRecord.FromMeasureRelocated = FromMeasureRelocated;
			eventRecord.ToMeasureRelocated = ToMeasureRelocated;
			eventRecord.AreOriginalMeasuresSwapped = AreOriginalMeasuresSwapped;
			eventRecord.IsOriginalGeometryReversed = IsOriginalGeometryReversed;
			// Shape and BackingRow-derived values are not copied; the shape must be regenerated
			// for the copy.
			eventRecord.NeedsShapeUpdate = NeedsShapeUpdate;
			eventRecord.NeedsLocErrorUpdate = NeedsLocErrorUpdate;
			eventRecord.LocError = LocError;
			return eventRecord;
		}

		/// <summary>
		/// Determines if <see cref="EventRecord"/> should be updated in the underlying event file (table or feature class), based on any edited values.
		/// </summary>
		public bool IsModified()
		{
			return // Test for Any Modifications
				RouteId != OriginalRouteId
				|| GenericUtils.CompareFromDates(FromDate, OriginalFromDate) != 0
				|| GenericUtils.CompareToDates(ToDate, OriginalToDate) != 0
				|| FromMeasure != OriginalFromMeasure
				|| (!IsPointEvent && ToMeasure != OriginalToMeasure);
		}
	}
}
