/*
 * Maps rows of the Lrs_Event_Behavior table to EventBehavior objects and back. The constructor
 * fixes the six expected column names. FindFieldsIndices resolves those names against the table's
 * fields and throws an LrsException if any cannot be found. Only after that do CreateObjectFromRow
 * and UpdateRow read or write through the resolved FieldInfo entries. The object ID is read from
 * row.OID and is not written back by UpdateRow.
 */
using System;
using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core.Exceptions;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using NLog;

namespace ESRI.Solutions.AdvancedLRS.Core.DAL
{
	class EventBehaviorData : BaseGdbDataObject<EventBehavior>
	{
		private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
		/// <summary>
		/// Each FieldInfo holds a column name set in the constructor and, once SetFieldInfo has
		/// run, that column's lookup in the table's fields.
		/// </summary>
		private readonly FieldInfo _fieldObjectId = new FieldInfo();
		private readonly FieldInfo _fieldLrsId = new FieldInfo();
		private readonly FieldInfo _fieldNetworkId = new FieldInfo();
		private readonly FieldInfo _fieldEventTableId = new FieldInfo();
		private readonly FieldInfo _fieldActivityType = new FieldInfo();
		private readonly FieldInfo _fieldBehaviorType = new FieldInfo();

		internal EventBehaviorData()
		{
			_fieldObjectId.Name = "ObjectId";
			_fieldLrsId.Name = "LrsId";
			_fieldNetworkId.Name = "NetworkId";
			_fieldEventTableId.Name = "EventTableId";
			_fieldActivityType.Name = "ActivityType";
			_fieldBehaviorType.Name = "BehaviorType";
		}

		protected override void FindFieldsIndices(IFields fields)
		{
			_fieldObjectId.SetFieldInfo(fields);
			_fieldLrsId.SetFieldInfo(fields);
			_fieldNetworkId.SetFieldInfo(fields);
			_fieldEventTableId.SetFieldInfo(fields);
			_fieldActivityType.SetFieldInfo(fields);
			_fieldBehaviorType.SetFieldInfo(fields);

			// Here a missing column is fatal: the message is logged and thrown, so no behavior row
			// is read against an incomplete table.
			string notFoundFields = FieldInfo.GetMissingFields(_fieldObjectId,
				_fieldLrsId, _fieldNetworkId, _fieldEventTableId, _fieldActivityType, _fieldBehaviorType);
			if (!String.IsNullOrEmpty(notFoundFields))
			{
				string errMsg = String.Format(Properties.Resources.TableIsNotSetUpProperly, "Lrs_Event_Behavior")
					+ Environment.NewLine + String.Format(Properties.Resources.CannotFindFields, notFoundFields);
				_logger.Error(errMsg);
				throw new LrsException(errMsg);
			}
		}

		protected override EventBehavior CreateObjectFromRow(IRow row)
		{
			if (row == null) throw new ArgumentNullException("row");

			// Stored integer codes are cast straight to the ActivityTypes and EventBehaviorType
			// enums; in C# a code with no matching member still yields an enum value rather than
			// an error.
			return new EventBehavior
			       	{
			       		ObjectId = row.OID,
						LrsId = row.GetValue(_fieldLrsId).ToGuid(),
						NetworkId = row.GetValue(_fieldNetworkId).ToInt(),
						EventTableId = row.GetValue(_fieldEventTableId).ToGuid(),
						ActivityType = (ActivityTypes)row.GetValue(_fieldActivityType).ToInt(),
						BehaviorType = (EventBehaviorType)row.GetValue(_fieldBehaviorType).ToInt()
					};
		}

		protected override void UpdateRow(IRow row, EventBehavior eventBehavior)
		{
			if (row == null) throw new ArgumentNullException("row");

			// ObjectId is not set here, and ActivityType is written as a short while BehaviorType
			// is written as an int.
			row.SetValue(_fieldLrsId, eventBehavior.LrsId);
			row.SetValue(_fieldNetworkId, eventBehavior.NetworkId);
			row.SetValue(_fieldEventTableId, eventBehavior.EventTableId);
			row.SetValue(_fieldActivityType, (short)eventBehavior.ActivityType);
			row.SetValue(_fieldBehaviorType, (int)eventBehavior.BehaviorType);
		}
	}
}
