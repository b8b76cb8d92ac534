using System.Collections.Generic;

namespace ESRI.Solutions.AdvancedLRS.Core.EventRelocation
{
	/// <summary>
	///	Contextual information used by <see cref="EventRelocator"/> classes when modifying <see cref="EventRecord"/> objects.
	/// </summary>
	/// <remarks>
	///	Specifically, the purpose of this class is to keep track new records generated as a result of relocating an event along the edited route.
	///	This usually occurs when the edit results in an event being split into two parts or as a result of the <see cref="EventBehaviorType"/>.
	/// </remarks>
	internal class EventRecordContext
	{
		private IList<EventRecord> _newRecords;

		/// <summary>
		/// Registers new records that need to be saved on the event table.
		/// </summary>
		/// <remarks>
		/// If a relocated event needs to be split into two records or as a result of the <see cref="EventBehaviorType"/>, <see cref="EventRecord"/>s 
		/// are generated which cannot be saved within the <see cref="EventRelocator"/> classes.  
		/// This is because the new objects may need to be re-processed by other <see cref="EventRelocator"/> classes.
		/// Therefore, instead of inserting the new records within the <see cref="EventRelocator"/> classes, they are registered here to be inserted later.
		/// </remarks>
		public void RegisterNewRecord(EventRecord record)
		{
			// The list is created lazily, so a context that never registers anything hands back
			// null from PurgeNewRecords rather than an empty list.
			if (_newRecords == null)
				_newRecords = new List<EventRecord>();
			_newRecords.Add(record);
		}

		/// <summary>
		/// Retrieves all new <see cref="EventRecord"/>s that need to inserted in the event table <em>and clears the list</em>.
		/// </summary>
		/// <returns></returns>
		/// <remarks>
		/// This list is cleared because it is an ongoing queue that should be reset after each reading or tabular data.
		/// </remarks>
		public IList<EventRecord> PurgeNewRecords()
		{
			// Handing over the list and dropping the reference means later registrations start a
			// fresh queue; callers must treat a null result as "nothing new".
			IList<EventRecord> records = _newRecords;
			_newRecords = null;
			return records;
		}
	}
}
