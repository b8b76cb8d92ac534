/*
 * Lets a user pick an event table and choose, for each route activity, how that table's events
 * behave, keeping one Hashtable of activity-to-behavior entries per table in a cache. LoadControl
 * builds the activity rows and the table list, then CacheEventBehaviors reads the stored behaviors
 * for every table from the repository. Switching tables first writes the on-screen rows back into
 * the previous table's cache entry and then LoadBehaviors paints the new one. A click on a row
 * places a combo box over its Rules cell; the chosen value is written into the row and
 * RulesChanged is raised. SaveChanges flushes the current rows into the cache and writes every
 * table's entries in one edit operation, so LRS and the event properties must be set before
 * LoadControl runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.UI.Utils;
using NLog;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core.Utils;


namespace ESRI.Solutions.AdvancedLRS.UI.Controls
{
	public partial class EventBehaviorRulesControl : UserControl
	{
		public EventBehaviorRulesControl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Raised with null event data each time the inline combo commits a value, on selection or
		/// when it loses focus.
		/// </summary>
		public event EventHandler RulesChanged;
		protected void OnRulesChanged(EventArgs e)
		{
			// The delegate is copied to a local so a handler removed between the null check and
			// the call cannot leave a null invocation.
			EventHandler handler = RulesChanged;
			if (handler != null) handler(this, e);
		}

		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
		/// <summary>
		/// GetBehaviorTypeString picks entries by position, so this order (StayPut, Move, Retire,
		/// Snap, Cover) must stay in step with its switch.
		/// </summary>
		private static readonly string[] BehaviorTypes = new[] { Properties.Resources.StayPut, Properties.Resources.Move, Properties.Resources.Retire, Properties.Resources.Snap, Properties.Resources.Cover };
		private static readonly string DefaultBehavior = Properties.Resources.StayPut;// use first value of BehaviorTypes by default
		/// <summary>
		/// Row last clicked; the combo handlers write their value into its second subitem.
		/// </summary>
		private ListViewItem _lvItem;
		/// <summary>
		/// One Hashtable per entry of cboEventLayer.Items, at the same index, mapping ActivityTypes
		/// to EventBehaviorType; null when there is no LRS or no table.
		/// </summary>
		private List<Hashtable> _cachedEventBehaviors;
		/// <summary>
		/// Table whose rules are on screen; LoadControl sets it to -1 so the first selection change
		/// has no previous entry to write back into.
		/// </summary>
		private int _selectedEventLayerIndex = 0;
		/// <summary>
		/// Choices offered for the CartoRealignRoute row, set by the StoreReferentEvents setter.
		/// </summary>
		private string[] _cartoRealignBehaviorTypes;

		public Lrs LRS { get; set; }
		public int NetworkId { get; set; }
		public Guid EventTableId { get; set; }
		public string EventName { get; set; }
		public bool IsPointEvent { get; set; }

		/// <summary>
		/// Snap is offered only for these activities, and LoadBehaviors shows a stored Snap as the
		/// default behavior for any other activity.
		/// </summary>
		private readonly ActivityTypes[] ActivitiesWithSnapBehavior = new[]
				{
					ActivityTypes.CreateRoute,
					ActivityTypes.ReassignRoute,
					ActivityTypes.RealignRoute
				};
		/// <summary>
		/// Cover is offered only for these activities and only when the event table is not a point
		/// event.
		/// </summary>
		private readonly ActivityTypes[] ActivitiesWithCoverBehavior = new[]
				{
					ActivityTypes.ReassignRoute,
					ActivityTypes.RealignRoute,
					ActivityTypes.RetireRoute
				};

		private bool _storeReferentEvents;
		/// <summary>
		/// True offers HonorReferentLocation then HonorRouteMeasure; false offers HonorRouteMeasure
		/// alone and resets the CartoRealignRoute row to it, stopping at the first matching row.
		/// </summary>
		public bool StoreReferentEvents
		{
			get { return _storeReferentEvents; }
			set
			{
				_storeReferentEvents = value;
				if (value)
					_cartoRealignBehaviorTypes = new[] { Properties.Resources.HonorReferentLocation, Properties.Resources.HonorRouteMeasure };
				else
				{
					_cartoRealignBehaviorTypes = new[] { Properties.Resources.HonorRouteMeasure };
					for (int i = behaviorRulesList.Items.Count - 1; i >= 0; i--)
					{
						var lvItem = behaviorRulesList.Items[i];
						if (lvItem.Text == ActivityTypes.CartoRealignRoute.ToString())
						{
							lvItem.SubItems[1].Text = _cartoRealignBehaviorTypes[0];
							break;
						}
					}
				}
			}
		}

		private bool _isEventLayerVisible;
		/// <summary>
		/// The Resize handler reads the backing field to decide where the rule list sits.
		/// </summary>
		public bool IsEventLayerVisible
		{
			get { return _isEventLayerVisible; }
			set
			{
				_isEventLayerVisible = value;
				pnlEventLayer.Visible = _isEventLayerVisible;
			}
		}

		/// <summary>
		/// Turns display text back into the enum, the inverse of GetBehaviorTypeString plus the two
		/// carto realign values; text that matches nothing falls back to StayPut.
		/// </summary>
		private EventBehaviorType GetBehaviorCode(string behaviorName)
		{
			if (behaviorName == Properties.Resources.StayPut) return EventBehaviorType.StayPut;
			if (behaviorName == Properties.Resources.Move) return EventBehaviorType.Move;
			if (behaviorName == Properties.Resources.Retire) return EventBehaviorType.Retire;
			if (behaviorName == Properties.Resources.Snap) return EventBehaviorType.Snap;
			if (behaviorName == Properties.Resources.Cover) return EventBehaviorType.Cover;
			if (behaviorName == Properties.Resources.HonorReferentLocation) return EventBehaviorType.HonorReferentLocation;
			if (behaviorName == Properties.Resources.HonorRouteMeasure) return EventBehaviorType.HonorRouteMeasure;
			return EventBehaviorType.StayPut;
		}

		/// <summary>
		/// Accepts either the localized name or the enum's ToString form; rows are created with
		/// a.ToString(), so the literal branch is what matches them. Unmatched text yields
		/// CalibrateRoute.
		/// </summary>
		private ActivityTypes GetActivityType(string activityTypeName)
		{
			if (activityTypeName == Core.Properties.Resources.CreateRoute || activityTypeName == "CreateRoute") return ActivityTypes.CreateRoute;
			if (activityTypeName == Core.Properties.Resources.CalibrateRoute || activityTypeName == "CalibrateRoute") return ActivityTypes.CalibrateRoute;
			if (activityTypeName == Core.Properties.Resources.ReverseRoute || activityTypeName == "ReverseRoute") return ActivityTypes.ReverseRoute;
			if (activityTypeName == Core.Properties.Resources.RetireRoute || activityTypeName == "RetireRoute") return ActivityTypes.RetireRoute;
			if (activityTypeName == Core.Properties.Resources.ExtendRoute || activityTypeName == "ExtendRoute") return ActivityTypes.ExtendRoute;
			if (activityTypeName == Core.Properties.Resources.ReassignRoute || activityTypeName == "ReassignRoute") return ActivityTypes.ReassignRoute;
			if (activityTypeName == Core.Properties.Resources.RealignRoute || activityTypeName == "RealignRoute") return ActivityTypes.RealignRoute;

			if (activityTypeName == Properties.Resources.RealignOverlap || activityTypeName == "RealignOverlap") return ActivityTypes.RealignOverlap;
			if (activityTypeName == Properties.Resources.CartoRealignRoute || activityTypeName == "CartoRealignRoute") return ActivityTypes.CartoRealignRoute;
			if (activityTypeName == Core.Properties.Resources.LoadRoute || activityTypeName == "LoadRoute") return ActivityTypes.LoadRoute;

			//default
			return ActivityTypes.CalibrateRoute;
		}

		private void SetDefaultActivities()
		{
			int i = 0;
			foreach (var t in Enum.GetValues(typeof(ActivityTypes)))
			{
				var a = (ActivityTypes)t;
				behaviorRulesList.Items[i].SubItems[1].Text = DefaultBehavior;
				i++;
			}
		}

		/// <summary>
		/// Paints the selected table's cached behaviors into the rows, matching each hashtable key
		/// to the row whose text maps to the same activity; nothing changes if the cache is missing
		/// or shorter than the selected index.
		/// </summary>
		private void LoadBehaviors()
		{
			if (LRS == null || _cachedEventBehaviors == null || cboEventLayer.SelectedIndex >= _cachedEventBehaviors.Count) return;
			var eventBehaviors = _cachedEventBehaviors[cboEventLayer.SelectedIndex];

			// GetValues returns values sorted by their numbers, so these bounds let keys outside
			// the declared range be skipped.
			var firstActivity = Enum.GetValues(typeof(ActivityTypes)).Cast<ActivityTypes>().First();
			var lastActivity = Enum.GetValues(typeof(ActivityTypes)).Cast<ActivityTypes>().Last();

			foreach (var eb in eventBehaviors)
			{
				var eventActivityType = (ActivityTypes)((DictionaryEntry)eb).Key;
				if (eventActivityType == ActivityTypes.CreateRoute) continue;	// Hardcoded to create only so always readonly
				if (eventActivityType == ActivityTypes.RetireEvent) continue;	//should not appear in the list
				if (eventActivityType < firstActivity || eventActivityType > lastActivity) continue;

				var eventBehaviorType = (EventBehaviorType)((DictionaryEntry)eb).Value;
				for (int i = 0; i < behaviorRulesList.Items.Count; i++)
				{
					var listItem = behaviorRulesList.Items[i];
					var listItemActivityType = listItem.SubItems[0].Text;
					if (eventActivityType != GetActivityType(listItemActivityType)) continue;
					// With referent events not stored, the row shows HonorRouteMeasure whatever
					// was saved; otherwise HonorReferentLocation shows choice 0 and any other
					// value shows choice 1.
					if (eventActivityType == ActivityTypes.CartoRealignRoute)
					{
						string behaviorText = _cartoRealignBehaviorTypes[0];
						if (StoreReferentEvents)
						{
							if (eventBehaviorType == EventBehaviorType.HonorReferentLocation) behaviorText = _cartoRealignBehaviorTypes[0];
							else behaviorText = _cartoRealignBehaviorTypes[1];
						}
						listItem.SubItems[1].Text = behaviorText;
						break;
					}

					string behaviorTypeString = GetBehaviorTypeString(eventBehaviorType);
					// Example: a stored Snap for ExtendRoute, which is not in
					// ActivitiesWithSnapBehavior, is shown as StayPut.
					if (behaviorTypeString.Equals("SNAP", StringComparison.InvariantCultureIgnoreCase) && !ActivitiesWithSnapBehavior.Contains(eventActivityType))
						behaviorTypeString = DefaultBehavior;
					listItem.SubItems[1].Text = behaviorTypeString;
					break;
				}

			}
		}

		private void cboListView_SelectedValueChanged(object sender, EventArgs e)
		{
			_lvItem.SubItems[1].Text = cbListViewCombo.Text;
			cbListViewCombo.Visible = false;
			OnRulesChanged(null);
		}

		/// <summary>
		/// Committing on Leave as well keeps the choice when the user clicks elsewhere without
		/// changing the selection.
		/// </summary>
		private void cboListView_Leave(object sender, EventArgs e)
		{
			_lvItem.SubItems[1].Text = cbListViewCombo.Text;
			cbListViewCombo.Visible = false;
			OnRulesChanged(null);
		}

		/// <summary>
		/// Enter (13) only hides the combo; Escape (27) first restores the row's current value so
		/// the edit is abandoned.
		/// </summary>
		private void cboListView_KeyPress(object sender, KeyPressEventArgs e)
		{
			switch (e.KeyChar)
			{
				case (char)13:
					cbListViewCombo.Visible = false;
					break;
				case (char)27:
					cbListViewCombo.Text = _lvItem.SubItems[1].Text;
					cbListViewCombo.Visible = false;
					break;
			}
		}


		/// <summary>
		/// Finds the row under the pointer, sizes the combo to that row's Rules cell, fills it with
		/// the choices allowed for the row's activity and shows it focused; a click that hits no
		/// row does nothing.
		/// </summary>
		private void behaviorRulesList_MouseUp(object sender, MouseEventArgs e)
		{
			_lvItem = behaviorRulesList.GetItemAt(e.X, e.Y);

			if (_lvItem != null)
			{
				Rectangle newBounds = _lvItem.Bounds;

				int colEndPos;
				int colStartPos;
				int col1EndPos;
				int col1StartPos;

				//Columns are ordered in reverse if layout is right to left
				if (GlobalizationHelper.IsRightToLeft())
				{
					// Figure column positions
					colEndPos = newBounds.Right - behaviorRulesList.Columns[0].Width;
					// Measured from the right edge: colEndPos is the left edge of the Activity
					// column and col1EndPos the left edge of the Rules column. Example: Right 320,
					// widths 180 and 140 give 140 and 0, a width of 140 at X -2, then shifted by
					// the list width less 320.
					col1EndPos = colEndPos - behaviorRulesList.Columns[1].Width;

					// exit if columns are not visible
					if (colEndPos > behaviorRulesList.Width) return;
					if (colEndPos < 0) colEndPos = 0;
					if (col1EndPos > behaviorRulesList.Width) col1EndPos = behaviorRulesList.Width - 4;

					// Setup combobox location
					newBounds.Width = colEndPos - col1EndPos;
					newBounds.X = col1EndPos - 2;
					newBounds.Y = newBounds.Y + behaviorRulesList.Top;

					// Compensate for RTL
					newBounds.X = newBounds.X + (behaviorRulesList.Width - behaviorRulesList.Columns[0].Width - behaviorRulesList.Columns[1].Width);
				}
				else
				{
					// Figure column positions
					colStartPos = newBounds.Left + behaviorRulesList.Columns[0].Width;
					// Example: Left 0, widths 180 and 140 give 180 and 320, a combo 140 wide at X
					// 182; in a list 300 wide the end is clamped to 296, giving a width of 114.
					col1StartPos = colStartPos + behaviorRulesList.Columns[1].Width;

					// exit if columns are not visible
					if (colStartPos > behaviorRulesList.Width) return;
					if (colStartPos < 0) colStartPos = 0;
					if (col1StartPos > behaviorRulesList.Width) col1StartPos = behaviorRulesList.Width - 4;

					newBounds.Width = col1StartPos - colStartPos;
					newBounds.X = colStartPos + 2;
					// Item bounds are relative to the list while the combo is its sibling in
					// panel1, so the list's Top and Left are added.
					newBounds.Y = newBounds.Y + behaviorRulesList.Top;

					newBounds.X = newBounds.X + behaviorRulesList.Left;
				}

				cbListViewCombo.Bounds = newBounds;
				cbListViewCombo.Items.Clear();

				var a = GetActivityType(_lvItem.Text);
				if (a == ActivityTypes.CartoRealignRoute)
				{
					cbListViewCombo.Items.AddRange(_cartoRealignBehaviorTypes);
				}
				else
				{
					if (ActivitiesWithSnapBehavior.Contains(a))
					{
						cbListViewCombo.Items.AddRange(BehaviorTypes);
					}
					else
					{
						var snapToken = Properties.Resources.Snap.ToUpper();
						cbListViewCombo.Items.AddRange(BehaviorTypes.Where(bt => !bt.ToUpper().Equals(snapToken)).ToArray());
					}

					// The point flag comes from the entry of the displayed table, and the
					// control's IsPointEvent property is used when that entry has no name.
					NamedEventTable nameEventTable = (NamedEventTable)cboEventLayer.Items[_selectedEventLayerIndex];
					var isPointEvent = nameEventTable.IsPointEvent;
					if (nameEventTable.Name == null)
						isPointEvent = IsPointEvent;
					if (!ActivitiesWithCoverBehavior.Contains(a) || isPointEvent)
					{
						var coverItemIndex = cbListViewCombo.Items.IndexOf(Properties.Resources.Cover);
						if (coverItemIndex > -1)
							cbListViewCombo.Items.RemoveAt(coverItemIndex);
					}
				}

				// Preselects the row's current value so an unchanged commit rewrites the same
				// text.
				cbListViewCombo.Text = _lvItem.SubItems[1].Text;
				cbListViewCombo.Visible = true;

				cbListViewCombo.BringToFront();
				cbListViewCombo.Focus();
			}
		}

		#region Case Table Helpers

		private void EventBehaviorRulesControl_Load(object sender, EventArgs e)
		{
		}

		#endregion

		/// <summary>
		/// Maps the enum to display text by position in BehaviorTypes; any value outside the five
		/// cases, HonorReferentLocation and HonorRouteMeasure included, returns the Snap text.
		/// </summary>
		private string GetBehaviorTypeString(EventBehaviorType eventBehaviorType)
		{
			string etString = string.Empty;

			switch (eventBehaviorType)
			{
				case EventBehaviorType.StayPut:
					etString = BehaviorTypes[0];
					break;

				case EventBehaviorType.Move:
					etString = BehaviorTypes[1];
					break;

				case EventBehaviorType.Retire:
					etString = BehaviorTypes[2];
					break;

				case EventBehaviorType.Snap:
					etString = BehaviorTypes[3];
					break;

				case EventBehaviorType.Cover:
					etString = BehaviorTypes[4];
					break;

				default:		//If no route behavior found.
					etString = BehaviorTypes[3];
					break;
			}
			return etString;
		}



		/// <summary>
		/// Rebuilds columns, rows and the table list, then the cache; without LRS it shows an error
		/// and leaves the control empty, and any exception is logged and shown.
		/// </summary>
		public void LoadControl()
		{
			try
			{
				behaviorRulesList.Columns.Clear();
				behaviorRulesList.Items.Clear();
				cboEventLayer.Items.Clear();
				_selectedEventLayerIndex = -1;

				if (LRS == null)
				{
					MessageBox.Show(Properties.Resources.ALRSNotSet, Properties.Resources.InitializeWindowError, MessageBoxButtons.OK, MessageBoxIcon.Error);
					return;
				}

				behaviorRulesList.View = View.Details;
				behaviorRulesList.FullRowSelect = true;

				//Activity Column
				ColumnHeader colHdr = new ColumnHeader();
				colHdr.Text = Properties.Resources.Activity;
				colHdr.Width = 180;
				behaviorRulesList.Columns.Add(colHdr);

				//Rules Column
				colHdr = new ColumnHeader();
				colHdr.Text = Properties.Resources.Rules;
				colHdr.Width = 140;
				behaviorRulesList.Columns.Add(colHdr);

				// check ACE license for Indefinite routes
				bool hasACELicense = ProductEnvironment.GetProductType() == ProductType.ArcView;

				foreach (var t in Enum.GetValues(typeof(ActivityTypes)))
				{
					var a = (ActivityTypes)t;
					if (a == ActivityTypes.CreateRoute) continue;	// Hardcoded to create only so readonly
					if (a == ActivityTypes.RetireEvent) continue;	//should not appear in the list

					// Indefinite things are only available with a higher level license
					if (hasACELicense)
					{
						switch (a)
						{
							case ActivityTypes.ReverseRoute:
							case ActivityTypes.RealignOverlap:
								continue;
						}
					}

					var item = new ListViewItem(a.ToString());
					// These row defaults match the defaults CacheEventBehaviors puts in each
					// hashtable.
					item.SubItems.Add((a == ActivityTypes.CartoRealignRoute) ? Properties.Resources.HonorReferentLocation : Properties.Resources.StayPut);
					behaviorRulesList.Items.Add(item);
				}

				NamedEventTable nameEventTable;
				// An empty EventTableId lists every table of every network as "network\table";
				// otherwise a single fixed entry is added and the selector is disabled.
				if (EventTableId == Guid.Empty)
				{
					foreach (Network network in LRS.Networks)
					{
						foreach (EventTable eventTable in network.EventTables)
						{
							nameEventTable = new NamedEventTable() { Name = network.Name + "\\" + eventTable.Name, EventId = eventTable.EventId, NetworkId = network.NetworkId, IsPointEvent = eventTable.IsPointEvent };
							cboEventLayer.Items.Add(nameEventTable);
						}
					}
				}
				else
				{
					nameEventTable = new NamedEventTable() { Name = EventName, EventId = EventTableId, NetworkId = NetworkId, IsPointEvent = IsPointEvent };
					cboEventLayer.Items.Add(nameEventTable);
					cboEventLayer.Enabled = false;
				}
				cboEventLayer.DisplayMember = "Name";
				// The cache must exist before index 0 is selected, because the selection handler
				// calls LoadBehaviors, which reads it.
				CacheEventBehaviors();
				if (cboEventLayer.Items.Count > 0)
				{
					cboEventLayer.SelectedIndex = 0;
				}

				// Disables the list when there are no tables; this line never re-enables a list
				// that is already disabled.
				behaviorRulesList.Enabled = behaviorRulesList.Enabled && cboEventLayer.Items.Count > 0;
			}
			catch (Exception ex)
			{
				MessageBoxHelper.ShowErrorMesssageBox(Logger, ex, Properties.Resources.EventBehaviorRulesFormError);
			}
		}

		/// <summary>
		/// The order matters: rows are saved into the old table's entry before the index changes,
		/// then the new table's rules are loaded over them.
		/// </summary>
		private void cboEventLayer_SelectedIndexChanged(object sender, EventArgs e)
		{
			try
			{
				if (cboEventLayer.SelectedIndex >= 0)
				{
					UpdateEventBehaviorCache(_selectedEventLayerIndex);
					_selectedEventLayerIndex = cboEventLayer.SelectedIndex;
					LoadBehaviors();
				}
			}
			catch (Exception ex)
			{
				MessageBoxHelper.ShowErrorMesssageBox(Logger, ex, Properties.Resources.EventBehaviorRulesFormError);
			}
		}

		/// <summary>
		/// Flushes the on-screen rows into the selected table's entry, then returns the entry for
		/// eventIndex; an index at or past the table count, or any exception such as a negative
		/// index or a missing cache, yields null.
		/// </summary>
		public Hashtable GetEventBehaviorRules(int eventIndex)
		{
			try
			{
				if (eventIndex < cboEventLayer.Items.Count)
				{
					UpdateEventBehaviorCache(cboEventLayer.SelectedIndex);
					return _cachedEventBehaviors[eventIndex];
				}
			}
			catch
			{
			}
			return null;
		}

		public void SaveChanges()
		{
			// Returns silently unless the cache lines up one-to-one with the table list.
			if (LRS == null || _cachedEventBehaviors == null || _cachedEventBehaviors.Count != cboEventLayer.Items.Count) return;
			if (cboEventLayer.Items.Count == 0) return;

			WorkspaceEditing editSession = null;
			try
			{
				UpdateEventBehaviorCache(cboEventLayer.SelectedIndex);
				editSession = new WorkspaceEditing(LRS.FeatureWorkspace as IWorkspaceEdit2);
				// Every table's writes share one edit operation; a failure stops editing without
				// saving, so no partial set is kept.
				editSession.StartEditing(true);
				editSession.StartEditOperation();
				var ebr = new EventBehaviorRepository(new AdvancedLrsDataset(LRS.FeatureWorkspace), LRS.UserSchemaPrefix);

				for (int eventTableId = 0; eventTableId < cboEventLayer.Items.Count; eventTableId++)
				{
					NamedEventTable currentEventTable = (NamedEventTable)cboEventLayer.Items[eventTableId];
					if (currentEventTable != null)
					{
						var behaviorHashTable = _cachedEventBehaviors[eventTableId];
						foreach (var t in Enum.GetValues(typeof(ActivityTypes)))
						{
							var a = (ActivityTypes)t;
							// Every enum value is written for every table, with StayPut for any
							// activity missing from the hashtable.
							EventBehaviorType eb = EventBehaviorType.StayPut;
							if (behaviorHashTable.ContainsKey(a))
							{
								eb = (EventBehaviorType)behaviorHashTable[a];
							}
							IQueryFilter queryFilter = new QueryFilterClass();
							// LrsId and EventTableId are matched as upper-case braced GUID strings
							// and NetworkId and ActivityType as numbers; the first match is
							// updated, and a new record is added only when none exists.
							queryFilter.WhereClause = "LrsId='" + LRS.LrsId.ToString("B").ToUpper() + "' and NetworkId=" + currentEventTable.NetworkId + " and EventTableId='" + currentEventTable.EventId.ToString("B").ToUpper() + "' and ActivityType=" + (int)a;

							var ebList = new List<EventBehavior>(ebr.GetMultiple(queryFilter, true));
							if (ebList.Count > 0)
							{
								var eveb = ebList[0];
								eveb.BehaviorType = eb;
								ebr.Update(eveb);
							}
							else
							{
								var neweb = new EventBehavior() { LrsId = LRS.LrsId, NetworkId = currentEventTable.NetworkId, EventTableId = currentEventTable.EventId, ActivityType = a, BehaviorType = eb };
								ebr.Add(neweb);
							}
						}
					}
				}

				editSession.StopEditOperation();
				editSession.StopEditing(true);
			}
			catch (Exception ex)
			{
				if (editSession != null)
					editSession.StopEditing(false);
				MessageBoxHelper.ShowErrorMesssageBox(Logger, ex);
			}
		}

		/// <summary>
		/// Builds one hashtable per combo entry in the same order, filling each activity with its
		/// default (HonorReferentLocation for CartoRealignRoute, otherwise StayPut) and replacing
		/// it with the first stored record found, using one query per table per activity.
		/// </summary>
		private void CacheEventBehaviors()
		{
			if (LRS == null || cboEventLayer.Items.Count == 0)
			{
				_cachedEventBehaviors = null;
				return;
			}
			_cachedEventBehaviors = new List<Hashtable>();
			var ebr = new EventBehaviorRepository(new AdvancedLrsDataset(LRS.FeatureWorkspace), LRS.UserSchemaPrefix);

			foreach (NamedEventTable currentEventTable in cboEventLayer.Items)
			{
				Hashtable ebHash = new Hashtable();
				// The hashtable is added even for a null entry so cache indices stay aligned with
				// combo indices.
				_cachedEventBehaviors.Add(ebHash);

				if (currentEventTable != null)
				{
					foreach (var t in Enum.GetValues(typeof(ActivityTypes)))
					{
						var a = (ActivityTypes)t;
						if (!ebHash.ContainsKey(a))
						{
							var defaultBehavior = a == ActivityTypes.CartoRealignRoute ? EventBehaviorType.HonorReferentLocation : EventBehaviorType.StayPut;
							ebHash.Add(a, defaultBehavior);
						}

						IQueryFilter queryFilter = new QueryFilterClass();
						queryFilter.WhereClause = "LrsId='" + LRS.LrsId.ToString("B").ToUpper() + "' and NetworkId=" + currentEventTable.NetworkId + " and EventTableId='" + currentEventTable.EventId.ToString("B").ToUpper() + "' and ActivityType=" + (int)a;

						var ebList = new List<EventBehavior>(ebr.GetMultiple(queryFilter, true));
						if (ebList.Count > 0)
						{
							var eveb = ebList[0];
							if (ebHash.ContainsKey(a))
								ebHash[a] = eveb.BehaviorType;
						}
					}
				}
			}
		}

		/// <summary>
		/// Copies the rows' texts into the given table's hashtable via GetActivityType and
		/// GetBehaviorCode, changing only keys already present; it does nothing for an invalid
		/// index or a cache out of step with the list.
		/// </summary>
		private void UpdateEventBehaviorCache(int selectedEventLayerIndex)
		{
			if (LRS == null || cboEventLayer.Items.Count == 0 || selectedEventLayerIndex < 0 || selectedEventLayerIndex >= cboEventLayer.Items.Count || _cachedEventBehaviors == null
					|| _cachedEventBehaviors.Count != cboEventLayer.Items.Count)
				return;

			var behaviorHashTable = _cachedEventBehaviors[selectedEventLayerIndex];
			for (int i = 0; i < behaviorRulesList.Items.Count; i++)
			{
				var listItem = behaviorRulesList.Items[i];

				var listItemActivityText = listItem.SubItems[0].Text;
				var listItemActivity = GetActivityType(listItemActivityText);

				var listItemBehaviorText = listItem.SubItems[1].Text;
				var listItemBehavior = GetBehaviorCode(listItemBehaviorText);
				if (behaviorHashTable.ContainsKey(listItemActivity))
					behaviorHashTable[listItemActivity] = listItemBehavior;
			}
		}

		private void EventBehaviorRulesControl_Resize(object sender, EventArgs e)
		{
			// The rule list sits at the top when the event panel is visible and 100 pixels down
			// when it is hidden.
			behaviorRulesList.Top = (_isEventLayerVisible) ? 0 : 100;
		}

		/// <summary>
		/// Item type for cboEventLayer; DisplayMember "Name" makes the combo show Name.
		/// </summary>
		private class NamedEventTable
		{
			public string Name { get; set; }
			public Guid EventId { get; set; }
			public int NetworkId { get; set; }
			public bool IsPointEvent { get; set; }
		}
	}
}
