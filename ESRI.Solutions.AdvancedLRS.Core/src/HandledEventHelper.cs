/*
 * Holds a mutable pair of a table Guid and an integer object ID, both set by the constructor.
 */
using System;

namespace ESRI.Solutions.AdvancedLRS.Core
{
	public class HandledEventHelper
	{
		public Guid EventTableId { get; set; }
		public int ObjectId { get; set; }

		public HandledEventHelper(Guid eventTableId, int objectId)
		{
			EventTableId = eventTableId;
			ObjectId = objectId;
		}
	}
}
