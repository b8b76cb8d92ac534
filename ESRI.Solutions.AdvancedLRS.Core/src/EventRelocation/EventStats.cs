using System.Collections.Generic;

namespace ESRI.Solutions.AdvancedLRS.Core.EventRelocation
{
	/// <summary>
	/// Statistical Information about an event then being relocated.
	/// </summary>
	/// <remarks>
	/// When relocating an event, we need to capture information, like its overlap status, that changes as its being processed.
	/// The statistical information is captured here.
	/// </remarks>
	internal class EventStats
	{
		/// <summary>
		/// Did the event possibly intersect with an overlapped network segment (a network segment with more than one route).
		/// </summary>
		public bool IsFromOverlappedRoute;

		/// <summary>
		/// Is the event retired?
		/// </summary>
		public bool IsRetired;

		/// <summary>
		/// Edited event's ObjectID (system-defined field).
		/// </summary>
		public int OID;

		/// <summary>
		/// Indicates whether or not the event should retain original measures.
		/// </summary>
		public bool ShouldStayPut;

		/// <summary>
		/// Used to indicate if the option to reassign events is taking place and the event lands in the realigned portion.
		/// </summary>
		public bool IsOriginalEventInsideOfRealignedPortion;

		/// <summary>
		/// The network segments of the original route (prior to edit) and which are non-dominant (overlapped with routes with higher reference numbers).
		/// </summary>
		public List<List<double>> NonDominantSectionsOrigRoute = new List<List<double>>();

		/// <summary>
		/// The network segments of a concurrently overlapped route (the route which originally had this section dominant) and which are non-dominant.
		/// </summary>
		public List<List<double>> NonDominantSectionsConcurrentRoute = new List<List<double>>();

		/// <summary>
		/// Default Constructor
		/// </summary>
		public EventStats()
		{
		}
	}
}
