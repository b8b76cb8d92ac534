/*
 * Collects an effective date and a route ID for reversing a route, checks them, locks the route
 * and packs its start and end measures and end points into an ActivityDataObject that the caller
 * reads from EditActivityData once DialogResult is OK. The constructor reads the LRS, network and
 * persisted network feature class from the shared extension, sets up an optional lookup that maps
 * shown text to route keys, subscribes to editor and extension events, and fills the boxes from
 * the extension's selected redline. A route ID can be typed, picked on the map or built in the
 * multi-field form, and each path tries to lock the route and enables OK only if the lock
 * succeeds. Locks are tracked in _lockedRoutes, and _formLoading marks text set by code so it is
 * checked and locked at once.
 */
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.UI;
using ESRI.Solutions.AdvancedLRS.UI.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.UI.Utils;
using ESRI.Solutions.RoadsAndHighways.Core;
using ESRI.Solutions.RoadsAndHighways.Core.Classes;
using ESRI.Solutions.RoadsAndHighways.Core.Helpers;
using ESRI.Solutions.RoadsAndHighways.UI.ExtensionMethods;
using ESRI.Solutions.RoadsAndHighways.UI.Extension;
using ESRI.Solutions.RoadsAndHighways.UI.HelperClasses;
using ESRI.Solutions.RoadsAndHighways.UI.Properties;
using ESRI.Solutions.RoadsAndHighways.UI.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using Redline = ESRI.Solutions.RoadsAndHighways.Core.Classes.Redline;
using SafeNativeMethods = ESRI.Solutions.RoadsAndHighways.UI.HelperClasses.SafeNativeMethods;

namespace ESRI.Solutions.RoadsAndHighways.UI.Forms
{
	/// <summary>
	/// User inputs to reverse a route:
	/// selected route on map
	/// run search route ID form
	/// </summary>
	public partial class ReverseRouteForm : Form, IRouteEditForm
	{
		private readonly IApplication _application;
		private readonly Extension.HighwayDataManagementExtension _ext;
		private readonly Lrs _lrs;
		private readonly IFeatureClass _mres;
		private readonly Network _network;
		private bool _formLoading;
		private readonly string _fieldSeparator;
		private List<string> _routeIdValues;
		/// <summary>
		/// Routes this dialog has already locked; the same set is passed to every LockRoute call.
		/// </summary>
		private readonly HashSet<string> _lockedRoutes = new HashSet<string>();
		/// <summary>
		/// Stays null unless the route ID is one field with a lookup table; getRouteId and
		/// getRouteIdDisplayValue then use plain text.
		/// </summary>
		private readonly LookupSelection _lookupSelection;

		public ReverseRouteForm(IApplication application)
		{
			InitializeComponent();
			GlobalizationHelper.SetRightToLeft(this);
			GlobalizationHelper.SetRightToLeft(errorProvider);

			_formLoading = true;
			// Cancel is the default so any close other than a successful OK reports Cancel.
			DialogResult = DialogResult.Cancel;
			_application = application;

			_ext = application.GetHighwaysToolsSharedExt() as HighwayDataManagementExtension;
			_mres = _ext.PersistedNetworkFeatureClass;
			_lrs = _ext.Lrs;
			_network = _ext.Network;
			_fieldSeparator = _ext.Network.FieldSeparator;

			if (_network != null)
			{
				var routeFieldNames = _network.GetRouteFieldNames();
				// The lookup only applies when the route ID is one field whose definition names a
				// lookup key field.
				if (routeFieldNames.Count == 1)
				{
					var nfn = routeFieldNames[0];
					if (nfn != null && !string.IsNullOrEmpty(nfn.LookupKeyField))
					{
						var lookupTable = nfn.GetLookupTable(_ext.Lrs.FeatureWorkspace);
						if (lookupTable != null)
						{
							var dataSource = new LookupTableDataSource(lookupTable, nfn.LookupKeyField, nfn.LookupDisplayField);
							_lookupSelection = new LookupSelection(dataSource);

							txtRouteID.AutoCompleteMode = AutoCompleteMode.Suggest;
							txtRouteID.AutoCompleteSource = AutoCompleteSource.CustomSource;
							// The list starts empty and is filled by RefreshAutoCompleteList as
							// the user types.
							txtRouteID.AutoCompleteCustomSource = null;
						}
					}
				}
			}
			

			InitEventListeners(true);
			InitFormControls();
			InitReadRedlineFromExt();

			//init error message with RouteID
			string routeId = getRouteId();
			string msg;
			RouteUtils.ValidateInputRouteIdCreateRoute(_ext, routeId, out msg);
			SetStatusMsg(txtRouteID, msg);
			// The error icon and then the status text are cleared right after, so the form opens
			// with no message shown.
			errorProvider.SetError(txtRouteID, string.Empty);
			toolStripStatusLabel2.Text = "";

			_formLoading = false;
		}

		/// <summary>
		/// Builds the route ID tooltip from the route field names joined by commas plus a separator
		/// hint, and hides the multi-field button when there is a single field.
		/// </summary>
		private void InitFormControls()
		{
			//initialize tool tip for route ID control
			string inputSeparatorHint;

			if (string.IsNullOrWhiteSpace(_fieldSeparator))
			{
				inputSeparatorHint = Resources.NoSeparator;
			}
			else
			{
				inputSeparatorHint = string.Format(Properties.Resources.SeparatorValue, _fieldSeparator);
			}

			string inputHint = string.Join(",",
				_network.GetRouteFieldNames().Select(fieldName => fieldName.Name).ToArray());

			toolTip.SetToolTip(txtRouteID, inputHint + Environment.NewLine + inputSeparatorHint);

			//initialize single field route ID input category
			if (_network.RouteFieldNamesCount == 1)
			{
				// A single field is typed directly; the load handler makes the box editable for
				// this case.
				btnOpenRouteIdForm.Visible = false;
			}
		}

		/// <summary>
		/// Shows the extension's selected redline in the boxes, or stores a new empty redline when
		/// none is selected.
		/// </summary>
		private void InitReadRedlineFromExt()
		{
			InitTextBoxesToEmpty();

			//read redline form ext
			Redline redline = _ext.RedlineSelected;

			//check valid redline 
			if (redline == null && _network != null)
			{
				Redline newRedline = new Redline(null, _lrs, _network.FieldSeparator);
				_ext.RedlineSelected = newRedline;
				InitTextBoxesToEmpty();
				return;
			}

			if (redline.EffectiveDate != null)
			{
				txtStartDate.Text = redline.EffectiveDate.Value.ToString();

				//read redline contents to dialog
				bool allowPadding =
					_network.RouteFieldNames.Any(nfn => !nfn.IsPaddingEnabled && !nfn.IsFixedLength);

				// With two or more such fields a stored route ID cannot be shown as is, so the
				// user is told and the box is left empty.
				if (!string.IsNullOrEmpty(redline.RouteId) && 
	                allowPadding && 
	                _network.RouteFieldNames.Count > 1)
				{
					// Prompt the user to include a field count and field separator, if input field doesn't have one but network does
					string message = Resources.VariableLengthRouteID;
					MessageBox.Show(this, message, "Roads and Highways", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
					txtRouteID.Text = string.Empty;
				}
				else
				{
					txtRouteID.Text = getRouteIdDisplayValue(redline.RouteId);
				}
			}
		}

		/// <summary>
		/// The date handler is detached while clearing so the empty text does not raise an
		/// invalid-date message or reset the redline's date.
		/// </summary>
		private void InitTextBoxesToEmpty()
		{
			txtStartDate.TextChanged -= txtStartDate_TextChanged;
			txtStartDate.Text = string.Empty;
			txtRouteID.Text = string.Empty;
			txtStartDate.TextChanged += txtStartDate_TextChanged;
		}

		private void ReverseRouteForm_Load(object sender, EventArgs e)
		{
			//turn on edit tabs in control
			if (_ext != null)
				_ext.ActivityFormShow(true);

			// Designer makes the route box read-only; only a single-field ID may be typed.
			if (_network.RouteFieldNamesCount == 1)
			{
				txtRouteID.ReadOnly = false;
			}
		}

		private void buttonOK_Click(object sender, EventArgs e)
		{
			if (!InputValidationOnOk())
				return;

			string routeId = getRouteId();
			// Without a lock the dialog is closed through the cancel path.
			if (!UserInputForActivityFormHelper.UserHasRouteLock(this, _lrs, _network, routeId))
			{
				buttonCancel_Click(sender, null);
				// No lock, input controls should be disabled, exit here
				return;
			}

			//transfer redline data to _redlineFeature to apply to map
			Redline redlineSelected = _ext.RedlineSelected;
			if (_ext.RedlineSelected == null)
			{
				redlineSelected = new Redline(null, _lrs, _network.FieldSeparator);
			}

			double startM, endM;
			// Measures are read at the extension's temporal date and span the whole route.
			CoreRouteUtils.GetRouteStartEndMeasures(_mres, _ext.Lrs, _network, routeId, _ext.TemporalDate, out startM, out endM);
			redlineSelected.FromMeasure = startM;
			redlineSelected.ToMeasure = endM;
			redlineSelected.EffectiveDate = txtStartDate.Text.ToNullableDateTime();
			redlineSelected.RouteId = routeId;

			//convert routeid string to fields
			var routeIdFields = _ext.GetRouteIdFields();
			// Splits the route ID into its field values using the extension's route ID fields.
			redlineSelected.SetRouteIdAsList(_network.ParseRouteId(routeId, routeIdFields));

			_ext.RedlineSelected2 = redlineSelected;

			ActivityDataObject DataObject = new ActivityDataObject();

			//Get GDB data for from/to measures
			if (!UserInputForActivityFormHelper.PreProcHelperGetXyAtMVals(DataObject, CorePublicConsts.ActivityNameReverseRoute, _ext, _mres, _lrs, _network, redlineSelected))
				return;

			//init class of orig from/to ND junction and gap vertices and route begin/end vertices
			if (!UserInputForActivityFormHelper.PreProcHelperFindCenterlinesAtXy(DataObject, _ext))
				return;

			DataObject.OrigFromPnt = CpQueryHelper.GetPointAtM(_lrs, _mres, _network, redlineSelected.RouteId, redlineSelected.FromMeasure, false, _ext.TemporalDate);
			DataObject.OrigToPnt = CpQueryHelper.GetPointAtM(_lrs, _mres, _network, redlineSelected.RouteId, redlineSelected.ToMeasure, true, _ext.TemporalDate);

			// When the helper reports the gap endpoints as reversed, the from and to points are
			// swapped before use.
			if (CpQueryHelper.FlipGapEndpoints(_ext, DataObject.OrigFromPnt, DataObject.OrigToPnt))
			{
				var tempPnt = DataObject.OrigToPnt;
				DataObject.OrigToPnt = DataObject.OrigFromPnt;
				DataObject.OrigFromPnt = tempPnt;
			}
			DataObject.FirstSgIntersectsRoute = false;
			DataObject.LastSgIntersectsRoute = false;
			DataObject.FirstSgIntersectsRoutePnt = null;
			DataObject.LastSgIntersectsRoutePnt = null;

			// set begin and end m for activity result
			double firstM, lastM;
			// The route's first and last measures are kept on the extension for the activity
			// result.
			CoreRouteUtils.GetRouteStartEndMeasures(_mres, _ext.Lrs, _network, redlineSelected.RouteId, _ext.TemporalDate, out firstM, out lastM);
			_ext.FirstM = firstM;
			_ext.LastM = lastM;

			DataObject.DoNotApplyEventBehaviors = cbxDoNotApplyEventBehaviors.Checked;

			EditActivityData = DataObject;

			DialogResult = DialogResult.OK;
			Close();
		}

		/// <summary>
		/// Checks in order network, date, then route ID, stopping at the first failure and showing
		/// its message on the matching control.
		/// </summary>
		private bool InputValidationOnOk()
		{
			if (_mres == null || _ext.Network == null)
			{
				toolStripStatusLabel2.Text = Resources.NoNetworkSelected;
				return false;
			}
			//check Date input valid
			DateTime? effDate = null;

			// Drops the label's last character, so an 11-character label gives its first 10
			// characters for messages.
			string dateLabel = lblStartDate.Text.Substring(0, lblStartDate.Text.Length - 1);

			if (!string.IsNullOrEmpty(txtStartDate.Text))
			{
				DateTime temp;
				if (!GlobalizationHelper.TryParse(txtStartDate.Text, out temp))
				{
					SetStatusMsg(txtStartDate, string.Format(Resources.ValueInvalidDateFormat, dateLabel, GlobalizationHelper.GetDateFormat()));
					return false;
				}
				effDate = temp;
			}
			else // empty
			{
				SetStatusMsg(txtStartDate, string.Format(Resources.ValueNotSet, dateLabel));
				return false;
			}

			string message;
			//check RouteID input valid
			var oldDate = _ext.TemporalDate;
			// The route is checked as of the entered date, then the extension's own date is put
			// back.
			_ext.TemporalDate = effDate;
			var routeId = getRouteId();
			var valid = RouteUtils.ValidateInputRouteIdReverseRoute(_ext, routeId, out message);
			_ext.TemporalDate = oldDate;
			if (!valid)
			{
				SetStatusMsg(txtRouteID, message);
				return false;
			}

			return true;
		}

		/// <summary>
		/// While _formLoading is set, text set by code is checked and locked at once; otherwise
		/// only the autocomplete list is refreshed.
		/// </summary>
		private void txtRouteID_TextChanged(object sender, EventArgs e)
		{
			if (_formLoading)
			{
				txtRouteID_Validating(sender, null);
				return;
			}

			if (_lookupSelection != null)
			{
				_lookupSelection.RefreshAutoCompleteList(txtRouteID);
			}
		}

		private void dtpStartDate_ValueChanged(object sender, EventArgs e)
		{
			// Keeps only the date part, so a pick at 14:35 on a day is stored as that day at
			// midnight.
			DateTime date = new DateTime(dtpStartDate.Value.Year, dtpStartDate.Value.Month, dtpStartDate.Value.Day);
			txtStartDate.Text = date.ToString();
		}

		/// <summary>
		/// The redline's date is cleared first, so text that does not parse leaves it null; a valid
		/// date is stored and the network feature class is rebuilt.
		/// </summary>
		private void txtStartDate_TextChanged(object sender, EventArgs e)
		{
			if (_ext.RedlineSelected != null)
			{
				_ext.RedlineSelected.EffectiveDate = null;
			}
			DateTime tempDate;
			if (!GlobalizationHelper.TryParse(txtStartDate.Text, out tempDate))
			{
				SetStatusMsg((TextBox)sender, String.Format(ESRI.Solutions.AdvancedLRS.UI.Properties.Resources.InvalidDateFormat, GlobalizationHelper.GetDateFormat()));
				return;
			}
			if (_ext.RedlineSelected != null)
			{
				_ext.RedlineSelected.EffectiveDate = txtStartDate.Text.ToNullableDateTime();
			}

			if (_network.Name != null)
			{
				_ext.PersistedNetworkFeatureClass = DynamicFeatureClass.GetNetworkFeatureClass(_lrs, _network, null);
			}

			SetStatusMsg((TextBox)sender, string.Empty);
		}

		private void ReverseRouteForm_FormClosed(object sender, FormClosedEventArgs e)
		{
			// Removes the map graphics grouped under this fixed identifier.
			_application.GetMap().RemoveGraphics(new List<string>() { "270CCF7B-8F38-4DD2-9C5B-C20A9371094E" });

			//turn off edit tabs in control
			_ext.ActivityFormShow(false);
			// Detaching again after a cancel does no harm.
			InitEventListeners(false);

			// Set focus back to ArcMap
			SafeNativeMethods.SetFocus(new IntPtr(_application.hWnd));
		}

		/// <summary>
		/// Detaches listeners before closing so no extension event reaches the closing form.
		/// </summary>
		private void buttonCancel_Click(object sender, EventArgs e)
		{
			InitEventListeners(false);
			Close();
		}

		private void toolSelectRoute_Click(object sender, EventArgs e)
		{
			//Get the select tool selected
			_application.ActivateTool("ESRI.Solutions.RoadsAndHighways.UI.Tools.SelectRouteTool");
		}

		private void buttonOpenRteIdForm_Click(object sender, EventArgs e)
		{
			ShowRtIdsInputForm();
		}

		private void txtStartDate_DoubleClick(object sender, EventArgs e)
		{
			// Fills in today's date at midnight, which also raises the date text handler.
			DateTime todayDate = DateTime.Now;
			todayDate = new DateTime(todayDate.Year, todayDate.Month, todayDate.Day);
			txtStartDate.Text = todayDate.ToString();
		}

		/// <summary>
		/// Attaches (true) or detaches (false) the handlers of the editor's stop editing and of the
		/// extension's redline and route selection changes. Detaching twice does no harm.
		/// </summary>
		private void InitEventListeners(bool attach)
		{
			var editEvents = _application.GetEditor() as ESRI.ArcGIS.Editor.IEditEvents_Event;
			if (attach)
			{
				if (editEvents != null)
					editEvents.OnStopEditing += OnStopEditing;
				_ext.RedlineSelectionChanged += RedlineSelectionChanged;
				_ext.RouteSelectionChanged += RouteSelectionChanged;
			}
			else
			{
				if (editEvents != null)
					editEvents.OnStopEditing -= OnStopEditing;
				_ext.RedlineSelectionChanged -= RedlineSelectionChanged;
				_ext.RouteSelectionChanged -= RouteSelectionChanged;
			}
		}

		/// <summary>
		/// Stops listening to events and closes the dialog.
		/// </summary>
		/// <param name="save"></param>
		private void OnStopEditing(bool save)
		{
			InitEventListeners(false);
			Close();
		}

		/// <summary>
		/// General function used to show status message and update a control's error message.
		/// </summary>
		/// <param name="control"></param>
		/// <param name="msg"></param>
		private void SetStatusMsg(Control control, string msg)
		{
			toolStripStatusLabel2.Text = msg;
			if (control != null)
			{
				errorProvider.SetError(control, msg);
			}
		}

		/// <summary>
		/// This event is grabbed from ext when redline feature has been updated.
		/// </summary>
		/// <param name="sender">Ext object</param>
		/// <param name="e">Redline feature class object</param>
		private void RedlineSelectionChanged(object sender, RedlineSelectionChangedEventArgs e)
		{
			// Marks the text set by InitReadRedlineFromExt as loading so the route ID text handler
			// validates and locks it.
			_formLoading = true;

			InitReadRedlineFromExt();
			_formLoading = false;
		}

		/// <summary>
		/// A map-selected route is shown only if it can be locked and is not reported as new;
		/// otherwise the box is cleared, and its field values are kept only when the ID survives.
		/// </summary>
		private void RouteSelectionChanged(object sender, RouteSelectionChangedEventArgs e)
		{
			if (e != null && e.RouteId != null)
			{
				var routeId = e.RouteId;
				bool isNew, canLock;

				canLock = UserInputForActivityFormHelper.LockRoute(this, _lockedRoutes, _lrs, _network, routeId, out isNew);
				if (!canLock || isNew)
					routeId = string.Empty;

				txtRouteID.Text = getRouteIdDisplayValue(routeId);

				if (!string.IsNullOrEmpty(routeId))
				{
					_routeIdValues = e.RouteIdValues;
				}

				// OK and the checkbox follow the lock result, so a failed lock leaves OK disabled.
				SetControlsEnabled(canLock);
			}
		}

		/// <summary>
		/// Only acts when the route ID has two or more fields; the new form starts from the stored
		/// field values and the current text.
		/// </summary>
		private void ShowRtIdsInputForm()
		{
			SetStatusMsg(txtRouteID, string.Empty);

			if (_network.RouteFieldNamesCount > 1)
			{
				// Open multiple field route ID form
				MultipleRouteIdFieldsInputForm routeIdForm = new MultipleRouteIdFieldsInputForm(_ext, _network, _routeIdValues,
					txtRouteID.Text);
				// The dialog is owned by the process's main window.
				IWin32Window win32Window = new Win32WindowWrapper(Process.GetCurrentProcess().MainWindowHandle);

				if (routeIdForm.ShowDialog(win32Window) == DialogResult.OK)
				{
					_routeIdValues = routeIdForm.RouteIdValues;
					// Joins the chosen field values into one route ID before trying the lock.
					var routeId = _network.GetRouteId(_routeIdValues);
					bool isNew, canLock;

					canLock = UserInputForActivityFormHelper.LockRoute(this, _lockedRoutes, _lrs, _network, routeId, out isNew);
					if (!canLock || isNew)
						routeId = string.Empty;

					txtRouteID.Text = routeId;
					SetControlsEnabled(canLock);
				}
			}
		}

		/// <summary>
		/// Checks the route ID with the general rules and, only if it passes, tries the lock,
		/// clearing the box when the route cannot be locked or is new.
		/// </summary>
		private void txtRouteID_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			SetStatusMsg((TextBox)sender, string.Empty);

			string message;
			var routeId = getRouteId();
			var valid = RouteUtils.ValidateInputRouteId(_ext, routeId, out message);
			SetStatusMsg(txtRouteID, message);

			if (valid)
			{
				bool isNew, canLock;

				canLock = UserInputForActivityFormHelper.LockRoute(this, _lockedRoutes, _lrs, _network, routeId, out isNew);
				if (!canLock || isNew)
					txtRouteID.Text = string.Empty;

				SetControlsEnabled(canLock);
			}
		}

		private void SetControlsEnabled(bool enabled)
		{
			cbxDoNotApplyEventBehaviors.Enabled = enabled;
			btnOK.Enabled = enabled;
		}

		/// <summary>
		/// A temp edit activity data container used as ownship deliverable to data management editing class.
		/// </summary>
		public ActivityDataObject EditActivityData { get; set; }

		/// <summary>
		/// With a lookup, the shown text is mapped to its key value; otherwise the text is the
		/// route ID.
		/// </summary>
		private string getRouteId()
		{
			if (_lookupSelection == null)
				return txtRouteID.Text;

			return _lookupSelection.GetKeyValue(txtRouteID.Text);
		}

		/// <summary>
		/// Reverse of getRouteId: turns a key into the text shown, or returns it unchanged without
		/// a lookup.
		/// </summary>
		private string getRouteIdDisplayValue(string routeId)
		{
			if (_lookupSelection == null)
				return routeId;

			return _lookupSelection.GetDisplayValue(routeId);
		}
	}
}
