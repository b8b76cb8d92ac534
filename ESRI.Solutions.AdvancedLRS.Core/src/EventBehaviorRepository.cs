/*
 * Builds an EventBehavior repository by opening the Lrs_Event_Behavior table from the dataset's
 * feature workspace and handing it to an EventBehaviorData mapper, which the base repository then
 * uses as its data object.
 */
using System;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core.DAL;

namespace ESRI.Solutions.AdvancedLRS.Core
{
	[ComVisible(false)]
	public class EventBehaviorRepository : GdbBasedRepository<EventBehavior>
	{
		private EventBehaviorRepository()
		{
		}

		public EventBehaviorRepository(AdvancedLrsDataset advancedLrsDataset, string userSchemaPrefix)
		{
			if (advancedLrsDataset == null) throw new ArgumentNullException("advancedLrsDataset");
            if (advancedLrsDataset.FeatureWorkspace == null) throw new ArgumentNullException("advancedLrsDataset.FeatureWorkspace");

			EventBehaviorData obj = new EventBehaviorData();

            // A null prefix is treated as empty, so the bare table name is opened.
            obj.DataObjectTable = advancedLrsDataset.FeatureWorkspace.OpenTable((userSchemaPrefix ?? string.Empty) + "Lrs_Event_Behavior");
			GdbDataObject = obj;
		}
	}
}
