/*
 * A WinForms user control collects the parameters of a route edit (effective date, route ID, from
 * and to measures, and the recalibrate and whole-route flags), keeps them in step with a
 * RouteParametersModel, and reports which input is invalid. Assigning Application attaches the
 * control to the highway data management extension: it subscribes to route, redline, centerline,
 * measure-identify and tool-deactivation events, and it reads network settings such as the route
 * field names and the lookup table. Text boxes and model PropertyChanged notifications write to
 * each other, so the shared _processEvents flag is cleared during programmatic updates to keep the
 * two sides from echoing. Route locking through UserInputForActivityFormHelper.LockRoute decides
 * which inputs are enabled. Error properties drive the ErrorProviders and raise
 * ValidationChangedEvent, and measure graphics are drawn through Controller.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.UI;
using ESRI.Solutions.RoadsAndHighways.Core;
using ESRI.Solutions.RoadsAndHighways.Core.Helpers;
using ESRI.Solutions.RoadsAndHighways.UI.Extension;
using ESRI.Solutions.RoadsAndHighways.UI.HelperClasses;
using ESRI.Solutions.RoadsAndHighways.UI.Utils;
using ESRI.Solutions.RoadsAndHighways.UI.Properties;
using ESRI.Solutions.RoadsAndHighways.UI.ExtensionMethods;

namespace ESRI.Solutions.RoadsAndHighways.UI.Forms
{
	public partial class RouteParametersControl : UserControl
	{
		#region Fields

		/// <summary>
		/// Re-entrancy guard shared by every handler. While it is false, the text, model and
		/// selection handlers return early, so code that assigns control text or model values
		/// clears it first and then restores or resets it.
		/// </summary>
		private bool _processEvents = true;
		private IApplication _application;
		private HighwayDataManagementExtension _highwayDataManagementExtension;
		private Lrs _lrs;
		private Network _network;
		private IFeatureClass _mres;
		/// <summary>
		/// Records which of the three tool buttons started the current map tool.
		/// RouteSelectionChanged and MValueIdentified use it to decide which field a map result
		/// fills. The deactivation handlers reset it to None, and Dispose uses it to decide whether
		/// to clear the application's current tool.
		/// </summary>
		private ActiveTool _activeTool = ActiveTool.None;
		/// <summary>
		/// Route IDs that LockRoute has locked. In SetControlsEnabled's routeIdOnly mode, the
		/// measure inputs are enabled only when the current route ID is in this set.
		/// </summary>
		private HashSet<string> _lockedRoutes = new HashSet<string>();

		/// <summary>
		/// Per-field values of a multi-field route ID, taken from a map route selection or from the
		/// multi-field input form and handed back to that form as its starting values.
		/// SetControlsFromModel discards them whenever the model is reloaded.
		/// </summary>
		private List<string> _routeIdValues;
		/// <summary>
		/// Set only when the network has exactly one route field and its lookup table opens. While
		/// it is set, txtRouteId shows lookup display values and getRouteId converts them back to
		/// key values.
		/// </summary>
		private LookupSelection _lookupSelection;
		private RouteParametersModel _routeParametersModel;
		private string _dateError;
		private string _routeIdError;
		private string _fromMeasureError;
		private string _toMeasureError;
		private string _selectFromMeasureToolError;
		/// <summary>
		/// Message from SetIdentifyMToolActive when the date or route is missing. No icon shows it,
		/// but ValidationError returns it ahead of every other error until a non-blank route ID is
		/// typed or an identify tool starts.
		/// </summary>
		private string _validationError;
		/// <summary>
		/// The ActivityType setter acts only on a change. Assigning AddRoute to a new control
		/// therefore runs none of its switch, and the recalibrate checkbox keeps the checked,
		/// visible state that InitializeComponent gives it.
		/// </summary>
		private ActivityTypes _activityType = RouteParametersActivities.AddRoute;
		private bool _effectiveDatePanelVisible = true;
		private bool _retiredDatePanelVisible;
		private bool _routeIdPanelVisible = true;
		private bool _fromMeasurePanelVisible = true;
		private bool _toMeasurePanelVisible = true;
		private bool _calculateFromMVisible = true;
		private bool _calculateToMVisible = true;
		private bool _routeStartEndVisible;
		private bool _routeStartEndEnabled;
		private bool _recalibrateRouteDownstreamVisible = true;
		private bool _useWholeRouteVisible = true;
		/// <summary>
		/// When false, no from/to graphics are drawn. txtRouteId_Validating also reads this flag to
		/// choose the reassign-route validator and to accept any non-empty ID for RetireRoute.
		/// </summary>
		private bool _isDisplayMeasureGraphics = true;
		/// <summary>
		/// When true, the error messages returned by the Draw*MeasureGraphic calls are copied into
		/// FromMeasureError and ToMeasureError. Otherwise those messages are discarded.
		/// </summary>
		private bool _treatMissingMeasureGraphicsAsError = false;

		/// <summary>
		/// Each colour and ID pair is passed only to the matching Controller.DrawFromMeasureGraphic
		/// or DrawToMeasureGraphic call, so the from and to markers are drawn separately.
		/// </summary>
		private IRgbColor _fromMeasureGraphicColor = ArcObjectsColor.RgbColorViolet;
		private IRgbColor _toMeasureGraphicColor = ArcObjectsColor.RgbColorDarkViolet;
		private string _fromMeasureGraphicId = @"50E641E2-E8CF-4DCE-868A-D05BCFC22FDF";
		private string _toMeasureGraphicId = @"34DCC1F5-9DBE-4CC9-9C60-28ECEDBF6532";

		/// <summary>
		/// Shown on a calculate button when Controller reports a NaN or infinite length for the
		/// selected geometry.
		/// </summary>
		private string _noSelectedGeometryError = Resources.NoCenterlinesSelected;

		#endregion Fields

		public RouteParametersControl()
		{
			// InitializeComponent must run first, because the right-to-left setup and
			// InitializeControls both use the error providers and buttons it creates.
			InitializeComponent();
			//apply right-to-left UI alignment
			ESRI.Solutions.AdvancedLRS.UI.Utils.GlobalizationHelper.SetRightToLeft(errorProvider);
			ESRI.Solutions.AdvancedLRS.UI.Utils.GlobalizationHelper.SetRightToLeft(smallErrorProvider);

			InitializeControls();
		}

		/// <summary>
		/// Program the behaviour of error providers when multiple error providers are displayed at the same time
		/// </summary>
		private void InitializeControls()
		{
			// Only the from-measure tool gets top-right alignment. The other controls keep the
			// ErrorProvider default of middle right, which the padding below shifts.
			smallErrorProvider.SetIconAlignment(toolSelectFromMeasure, ErrorIconAlignment.TopRight);

			// Negative padding moves the small icon left over its control instead of beside it, by
			// one large icon width plus the control's border. For example, an icon 16 pixels wide
			// on a button with bounds 24 and client width 20 gives -16 - 24 + 20 = -20 pixels.
			int offsetX = -errorProvider.Icon.Width - toolSelectFromMeasure.Bounds.Width + toolSelectFromMeasure.ClientRectangle.Width;

			smallErrorProvider.SetIconPadding(toolSelectRoute, offsetX);
			smallErrorProvider.SetIconPadding(toolSelectFromMeasure, offsetX);
			smallErrorProvider.SetIconPadding(toolSelectToMeasure, offsetX);
			smallErrorProvider.SetIconPadding(btnCalculateFromM, offsetX);
			smallErrorProvider.SetIconPadding(btnCalculateToM, offsetX);

			// If txtDate's starting text does not parse, this call disables the route and measure
			// inputs. The DateError it sets is cleared on the next line, so the control opens
			// without an error icon.
			ValidateEffectiveDate();

			//Clear out messages as validating str updates messages to empty
			DateError = "";

			SetToolTips();
		}

		#region Event Handlers

		private void RedlineSelectionChanged(object sender, RedlineSelectionChangedEventArgs e)
		{
			// A redline selection made while the control is updating itself, or before a
			// Controller is assigned, is ignored.
			if (!_processEvents)
				return;

			if (Controller == null)
				return;

			// If the controller changes the model here, the model's PropertyChanged handler
			// refreshes txtRouteId, because events are enabled at this point. getRouteId then
			// reads the refreshed text.
			Controller.PopulateModelFromSelectedRedline();

			bool culdeSac;
			var routeId = getRouteId();
			// A locked route enables the measure inputs and turns the route-ID inputs back on if
			// they were off. An unlocked route disables the measure inputs. Listeners get the
			// result through RouteLockChangedEvent.
			var routeLocked = UserInputForActivityFormHelper.LockRoute(this, _lockedRoutes, _lrs, _network, routeId, out culdeSac);
			SetControlsEnabled(routeLocked, false);
			OnRouteLockChangedEvent(routeLocked);

			if (IsDisplayMeasureGraphics)
			{
				string fromMeasureErrorMessage;
				Controller.DrawFromMeasureGraphic(_fromMeasureGraphicColor, _fromMeasureGraphicId, out fromMeasureErrorMessage);
				string toMeasureErrorMessage;
				Controller.DrawToMeasureGraphic(_toMeasureGraphicColor, _toMeasureGraphicId, out toMeasureErrorMessage);

				// Both messages are copied, including empty ones, so a successful draw also clears
				// an earlier measure error, and each assignment raises ValidationChangedEvent.
				if (TreatMissingMeasureGraphicsAsError)
				{
					FromMeasureError = fromMeasureErrorMessage;
					ToMeasureError = toMeasureErrorMessage;
				}
			}
		}

		private void RouteParametersControl_Load(object sender, EventArgs eventArgs)
		{
			// A default model is created only when none was assigned before Load. Its precision
			// comes from the network only if Application was set before Load.
			if (_routeParametersModel == null)
			{
				_routeParametersModel = new RouteParametersModel();
				_routeParametersModel.PropertyChanged += RouteParametersModel_PropertyChanged;

				if (_network != null)
					_routeParametersModel.PrecisionDigits = _network.MeasuresDisplayPrecision;
			}
		}

		private void SetToolTips()
		{
			toolTip.SetToolTip(btnOpenRouteIdForm, Resources.MultiFieldRouteIDInput);
			toolTip.SetToolTip(btnCalculateFromM, Resources.CalculateFromMButton);
			toolTip.SetToolTip(btnCalculateToM, Resources.CalculateToMButton);
			toolTip.SetToolTip(toolSelectRoute, Resources.SelectRouteTool);
			toolTip.SetToolTip(toolSelectFromMeasure, Resources.SelectFromMeasureTool);
			toolTip.SetToolTip(toolSelectToMeasure, Resources.SelectToMeasureTool);
		}

		#endregion Event Handlers

		public HashSet<string> LockedRoutes
		{
			// Replacing the set changes which routes SetControlsEnabled treats as locked.
			// LockRoute adds to whichever set is current.
			get { return _lockedRoutes; }
			set { _lockedRoutes = value; }
		}

		public List<string> RouteIdValues
		{
			get { return _routeIdValues; }
		}

		public IApplication Application
		{
			get { return _application; }
			set
			{
				// Every assignment, including assigning the same application again, detaches from
				// the previous extension and reloads all network settings.
				_application = value;
				OnRefreshApplication();
			}
		}

		private void OnRefreshApplication()
		{
			// The old extension is detached first, so the handlers are never subscribed twice when
			// Application is reassigned.
			if (_highwayDataManagementExtension != null)
			{
				ManageEventListeners(false);
				_highwayDataManagementExtension = null;
			}

			if (_application == null)
			{
				_highwayDataManagementExtension = null;
				return;
			}

			// If the shared extension is not a HighwayDataManagementExtension, nothing else runs,
			// and _lrs and _network keep the values from any earlier application.
			_highwayDataManagementExtension = _application.GetHighwaysToolsSharedExt() as HighwayDataManagementExtension;
			if (_highwayDataManagementExtension != null)
			{
				ManageEventListeners(true);

				_lrs = _highwayDataManagementExtension.Lrs;
				_network = _highwayDataManagementExtension.Network;

				if (_network != null)
				{
					string separatorText = Resources.NoSeparator;
					if (!string.IsNullOrWhiteSpace(_network.FieldSeparator))
					{
						separatorText = string.Format(Resources.SeparatorValue, _network.FieldSeparator);
					}

					List<NetworkFieldName> fieldNames = _network.GetRouteFieldNames(null);
					// The route box tooltip lists the route field names joined by commas, then the
					// separator line. For fields A and B with separator "-", it reads "A,B", a new
					// line, and then SeparatorValue formatted with "-".
					string fieldNamesText = string.Join(",", fieldNames.Select(fieldName => fieldName.Name).ToArray());

					toolTip.SetToolTip(txtRouteId, fieldNamesText + Environment.NewLine + separatorText);

					// The multi-field input button appears only when the network has more than one
					// route field and the route-ID panel is shown.
					btnOpenRouteIdForm.Visible = fieldNames.Count > 1 && RouteIdPanelVisible;

					_routeIdValues = null;
					if (fieldNames.Count == 1)
					{
						// A single-field route ID can be typed directly. With several fields the
						// box keeps the read-only state set in InitializeComponent, and the ID is
						// entered through MultipleRouteIdFieldsInputForm.
						txtRouteId.ReadOnly = false;

						NetworkFieldName fieldName = fieldNames[0];
						if ((fieldName != null)
							&& (!string.IsNullOrEmpty(fieldName.LookupKeyField)) && (!string.IsNullOrEmpty(fieldName.LookupTableName)))
						{
							ITable table = fieldName.GetLookupTable(_highwayDataManagementExtension.Lrs.FeatureWorkspace);
							if (table != null)
							{
								var lookupSource = new LookupTableDataSource(table, fieldName.LookupKeyField, fieldName.LookupDisplayField);
								_lookupSelection = new LookupSelection(lookupSource);

								//Using custom source to enable realtime update
								// Appears that we need to set suggest first then custom look source - not sure why ?
								txtRouteId.AutoCompleteMode = AutoCompleteMode.Suggest;
								txtRouteId.AutoCompleteSource = AutoCompleteSource.CustomSource;
								// The custom source starts empty. txtRouteId_TextChanged fills it
								// through LookupSelection.RefreshAutoCompleteList as the user
								// types.
								txtRouteId.AutoCompleteCustomSource = null;
							}
						}

						// This runs even when the lookup table opened. It sets RouteIdError only
						// when a lookup table is configured but GetLookupTable returns null.
						SetErrorWhenLookupTableIsNotAccessible(fieldName);
					}

					string measureUnitName = LrsUnits.GetUnitName(_network.UnitsOfMeasure);
					// The label texts are used as format templates, with {0} replaced by the unit
					// name. After the first assignment the placeholder is gone, so a later
					// Application assignment leaves the labels unchanged.
					lblFromMeasure.Text = string.Format(lblFromMeasure.Text, measureUnitName);
					lblToMeasure.Text = string.Format(lblToMeasure.Text, measureUnitName);
				}

				_mres = _highwayDataManagementExtension.PersistedNetworkFeatureClass;

				// This initial sync runs only if Controller was assigned before Application.
				if (Controller != null)
				{
					Controller.PopulateModelFromSelectedRedline();

					bool culdeSac;
					var routeId = getRouteId();
					var routeLocked = UserInputForActivityFormHelper.LockRoute(this, _lockedRoutes, _lrs, _network, routeId, out culdeSac);
					SetControlsEnabled(routeLocked, false);
					OnRouteLockChangedEvent(routeLocked);
				}
			}
		}

		/// <summary>
		/// Detaching builds new delegates for the same methods on this instance. C# event removal
		/// matches on target and method, so these remove the earlier subscriptions. Each attach
		/// must be paired with one detach, or the handlers fire twice.
		/// </summary>
		private void ManageEventListeners(bool attach)
		{
			if (attach)
			{
				_highwayDataManagementExtension.RouteSelectionChanged += new HighwayDataManagementExtension.RouteSelectionChangedEventHandler(RouteSelectionChanged);
				_highwayDataManagementExtension.RedlineSelectionChanged += new HighwayDataManagementExtension.RedlineSelectionChangedEventHandler(RedlineSelectionChanged);
				_highwayDataManagementExtension.CenterlineSelectionChanged += new HighwayDataManagementExtension.CenterlineSelectionChangedEventHandler(CenterlineSelectionChanged);
				_highwayDataManagementExtension.MeasureIdentified += new MeasureIdentifiedEventHandler(MValueIdentified);
				_highwayDataManagementExtension.IdentifyMToolDeactivated += IdentifyMToolIsDeactivated;
				_highwayDataManagementExtension.SelectRouteToolDeactivated += SelectRouteToolDeactivated;
			}
			else
			{
				_highwayDataManagementExtension.RouteSelectionChanged -= new HighwayDataManagementExtension.RouteSelectionChangedEventHandler(RouteSelectionChanged);
				_highwayDataManagementExtension.RedlineSelectionChanged -= new HighwayDataManagementExtension.RedlineSelectionChangedEventHandler(RedlineSelectionChanged);
				_highwayDataManagementExtension.CenterlineSelectionChanged -= new HighwayDataManagementExtension.CenterlineSelectionChangedEventHandler(CenterlineSelectionChanged);
				_highwayDataManagementExtension.MeasureIdentified -= new MeasureIdentifiedEventHandler(MValueIdentified);
				_highwayDataManagementExtension.IdentifyMToolDeactivated -= IdentifyMToolIsDeactivated;
				_highwayDataManagementExtension.SelectRouteToolDeactivated -= SelectRouteToolDeactivated;
			}
		}

		private void CenterlineSelectionChanged(object sender, CenterlineSelectionChangedEventArgs e)
		{
			//Clear out length error
			smallErrorProvider.SetError(btnCalculateFromM, null);
			smallErrorProvider.SetError(btnCalculateToM, null);
		}

		#region Properties

		[Browsable(true)]
		[Category(@"Data")]
		[DefaultValue(typeof(ActivityTypes), "")]
		[LocalizedDescription(@"SpecifiesTypeOfRouteEditingActivity", typeof(Resources))]
		public ActivityTypes ActivityType
		{
			get { return _activityType; }
			set
			{
				// Nothing happens unless the value changes. Changing the Checked states fires the
				// checkbox handlers, which write to the model. RetireRoute only unchecks
				// whole-route and leaves the recalibrate box as it was, while Direction unchecks
				// recalibrate but keeps it visible.
				if (_activityType != value)
				{
					_activityType = value;
					switch (_activityType)
					{
						case RouteParametersActivities.AddRoute:
							cbxRecalibrateRouteDownstream.Checked = false;
							RecalibrateRouteDownstreamVisible = false;
							break;
						case RouteParametersActivities.AddRange:
							cbxRecalibrateRouteDownstream.Checked = false;
							RecalibrateRouteDownstreamVisible = false;
							break;
						case RouteParametersActivities.Centerline:
							cbxRecalibrateRouteDownstream.Checked = true;
							RecalibrateRouteDownstreamVisible = true;
							break;
						case RouteParametersActivities.RetireRange:
							cbxRecalibrateRouteDownstream.Checked = true;
							RecalibrateRouteDownstreamVisible = true;
							break;
						case ActivityTypes.RetireRoute:
							cbxUseWholeRoute.Checked = false;
							break;
						case RouteParametersActivities.Direction:
							cbxRecalibrateRouteDownstream.Checked = false;
							RecalibrateRouteDownstreamVisible = true;
							cbxUseWholeRoute.Checked = false;
							break;
						default:
							cbxRecalibrateRouteDownstream.Checked = true;
							RecalibrateRouteDownstreamVisible = true;
							break;
					}
				}
			}
		}

		[Browsable(true)]
		[Category(@"Appearance")]
		[DefaultValue(typeof(bool), @"true")]
		[Description(@"Shows/hides Effective Date contorls")]
		public bool EffectiveDatePanelVisible
		{
			get { return _effectiveDatePanelVisible; }
			set
			{
				_effectiveDatePanelVisible = value;
				// Each panel setter shows or hides its whole group at once, independently of the
				// validation and enabled state.
				lblEffectiveDate.Visible = value;
				txtDate.Visible = value;
				dateTimePicker.Visible = value;
			}
		}

		[Browsable(true)]
		[Category(@"Appearance")]
		[DefaultValue(typeof(bool), @"false")]
		[Description(@"Shows/hides Retired Date contorls")]
		public bool RetiredDatePanelVisible
		{
			get { return _retiredDatePanelVisible; }
			set
			{
				_retiredDatePanelVisible = value;
				lblRetiredDate.Visible = value;
				txtRetiredDate.Visible = value;
				dateTimePickerRetired.Visible = value;
			}
		}

		[Browsable(true)]
		[Category(@"Appearance")]
		[DefaultValue(typeof(bool), @"true")]
		[Description(@"Shows/hides RouteId contorls")]
		public bool RouteIdPanelVisible
		{
			get { return _routeIdPanelVisible; }
			set
			{
				_routeIdPanelVisible = value;
				lblRouteId.Visible = value;
				txtRouteId.Visible = value;
				toolSelectRoute.Visible = value;
				// This overrides the field-count test in OnRefreshApplication. Setting true after
				// Application has been assigned shows the multi-field button even on a
				// single-field network.
				btnOpenRouteIdForm.Visible = value;
			}
		}

		[Browsable(true)]
		[Category(@"Appearance")]
		[DefaultValue(typeof(bool), @"true")]
		[Description(@"Shows/hides FromMeasure contorls")]
		public bool FromMeasurePanelVisible
		{
			get { return _fromMeasurePanelVisible; }
			set
			{
				_fromMeasurePanelVisible = value;
				lblFromMeasure.Visible = value;
				txtFromMeasure.Visible = value;
				toolSelectFromMeasure.Visible = value;
				// This also sets the calculate button's visibility, so whichever of
				// FromMeasurePanelVisible and CalculateFromMVisible is set last decides whether
				// the button shows.
				btnCalculateFromM.Visible = value;
			}
		}

		[Browsable(true)]
		[Category(@"Appearance")]
		[DefaultValue(typeof(bool), @"true")]
		[Description(@"Shows/hides ToMeasure contorls")]
		public bool ToMeasurePanelVisible
		{
			get { return _toMeasurePanelVisible; }
			set
			{
				_toMeasurePanelVisible = value;
				lblToMeasure.Visible = value;
				txtToMeasure.Visible = value;
				toolSelectToMeasure.Visible = value;
				// The same ordering applies here with CalculateToMVisible for the to-measure
				// calculate button.
				btnCalculateToM.Visible = value;
			}
		}

		[Browsable(true)]
		[Category(@"Appearance")]
		[DefaultValue(typeof(bool), @"true")]
		[Description(@"Shows/hides CalculateFromM button")]
		public bool CalculateFromMVisible
		{
			get { return _calculateFromMVisible; }
			set
			{
				_calculateFromMVisible = value;
				btnCalculateFromM.Visible = value;
			}
		}

		[Browsable(true)]
		[Category(@"Appearance")]
		[DefaultValue(typeof(bool), @"true")]
		[Description(@"Shows/hides CalculateToM button")]
		public bool CalculateToMVisible
		{
			get { return _calculateToMVisible; }
			set
			{
				_calculateToMVisible = value;
				btnCalculateToM.Visible = value;
			}
		}

		[Browsable(true)]
		[Category(@"Appearance")]
		[DefaultValue(typeof(bool), @"false")]
		[Description(@"Shows/hides the route start and end buttons")]
		public bool RouteStartEndVisible
		{
			get { return _routeStartEndVisible; }
			set
			{
				_routeStartEndVisible = value;
				// Visibility and enabled state are stored separately. The four buttons need
				// RouteStartEndEnabled as well before they respond.
				btnFromRouteStart.Visible = value;
				btnFromRouteEnd.Visible = value;
				btnToRouteStart.Visible = value;
				btnToRouteEnd.Visible = value;
			}
		}

		[Browsable(true)]
		[Category(@"Appearance")]
		[DefaultValue(typeof(bool), @"false")]
		[Description(@"Enables/disables the route start and end buttons")]
		public bool RouteStartEndEnabled
		{
			get { return _routeStartEndEnabled; }
			set
			{
				_routeStartEndEnabled = value;
				btnFromRouteStart.Enabled = value;
				btnFromRouteEnd.Enabled = value;
				btnToRouteStart.Enabled = value;
				btnToRouteEnd.Enabled = value;
			}
		}

		[Browsable(true)]
		[Category(@"Appearance")]
		[DefaultValue(typeof(bool), @"true")]
		[Description(@"Shows/hides RecalibrateRouteDownstream contorls")]
		public bool RecalibrateRouteDownstreamVisible
		{
			get { return _recalibrateRouteDownstreamVisible; }
			set
			{
				_recalibrateRouteDownstreamVisible = value;
				cbxRecalibrateRouteDownstream.Visible = value;
			}
		}

		[Browsable(true)]
		[Category(@"Appearance")]
		[DefaultValue(typeof(bool), @"true")]
		[Description(@"Shows/hides UseWholeRoute contorls")]
		public bool UseWholeRouteVisible
		{
			get { return _useWholeRouteVisible; }
			set
			{
				_useWholeRouteVisible = value;
				cbxUseWholeRoute.Visible = value;
			}
		}

		[Browsable(true)]
		[Category(@"Appearance")]
		[LocalizedDefaultValue(typeof(Resources), @"EffectiveDateLabel")]
		[Description(@"EffectiveDate label")]
		public string EffectiveDateLabel
		{
			get { return lblEffectiveDate.Text; }
			set { lblEffectiveDate.Text = value; }
		}

		public bool IsDisplayMeasureGraphics
		{
			// This flag is read when graphics are drawn, and also when the route ID is validated.
			get { return _isDisplayMeasureGraphics; }
			set { _isDisplayMeasureGraphics = value; }
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public IRgbColor FromMeasureGraphicColor
		{
			get { return _fromMeasureGraphicColor; }
			set { _fromMeasureGraphicColor = value; }
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public IRgbColor ToMeasureGraphicColor
		{
			get { return _toMeasureGraphicColor; }
			set { _toMeasureGraphicColor = value; }
		}

		public string FromMeasureGraphicId
		{
			get { return _fromMeasureGraphicId; }
			set { _fromMeasureGraphicId = value; }
		}

		public string ToMeasureGraphicId
		{
			get { return _toMeasureGraphicId; }
			set { _toMeasureGraphicId = value; }
		}

		public bool TreatMissingMeasureGraphicsAsError
		{
			get { return _treatMissingMeasureGraphicsAsError; }
			set { _treatMissingMeasureGraphicsAsError = value; }
		}

		/// <summary>The no selected Geometry Error message to display when the measure graphic could not be obtained</summary>
		public string NoSelectedGeometryError
		{
			get { return _noSelectedGeometryError; }
			set { _noSelectedGeometryError = value; }
		}

		public RouteParametersModel Model
		{
			get { return _routeParametersModel; }
			set
			{
				// The old model is unsubscribed before the reference is replaced, so a discarded
				// model no longer updates these controls.
				if (_routeParametersModel != null)
					_routeParametersModel.PropertyChanged -= RouteParametersModel_PropertyChanged;

				_routeParametersModel = value;

				if (_routeParametersModel != null)
				{
					_routeParametersModel.PropertyChanged += RouteParametersModel_PropertyChanged;

					// A null model leaves the controls as they are. Only a non-null model is
					// copied into them.
					SetControlsFromModel();
				}
			}
		}

		#endregion Properties

		#region Methods

		public void SetCalculateFromMButtonToolTip(string toolTipMessage)
		{
			toolTip.SetToolTip(btnCalculateFromM, toolTipMessage);
		}

		public void SetCalculateToMButtonToolTip(string toolTipMessage)
		{
			toolTip.SetToolTip(btnCalculateToM, toolTipMessage);
		}

		public void SetControlsFromModel()
		{
			// The previous flag value is saved and restored rather than forced to true, so a
			// caller that has already suppressed events stays suppressed after this returns.
			bool enabled = _processEvents;
			_processEvents = false;

			if (_routeParametersModel == null)
			{
				txtDate.Text = "";
				txtRouteId.Text = "";
				txtFromMeasure.Text = "";
				txtToMeasure.Text = "";
				cbxRecalibrateRouteDownstream.Checked = true;
				cbxUseWholeRoute.Checked = false;
				_routeIdValues = null;
			}
			else
			{
				// While events are off, these assignments do not write back through the
				// TextChanged handlers.
				txtDate.Text = _routeParametersModel.EffectiveDate.ToNullableString();
				txtRouteId.Text = getRouteIdDisplayValue(_routeParametersModel.RouteId);
				SetMeasureTextBox(txtFromMeasure, _routeParametersModel.FromMeasure);
				SetMeasureTextBox(txtToMeasure, _routeParametersModel.ToMeasure);
				cbxRecalibrateRouteDownstream.Checked = _routeParametersModel.IsRecalibrateRouteDownstream;
				cbxUseWholeRoute.Checked = _routeParametersModel.IsUseWholeRoute;
				_routeIdValues = null;
			}

			// Re-parsing the date enables or disables the route-ID inputs and writes the date back
			// to the model. The model's resulting PropertyChanged is ignored while _processEvents
			// is false.
			ValidateEffectiveDate();

			_processEvents = enabled;
		}

		private void RouteParametersModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Property names are compared as literal strings, so renaming a model property stops
			// that value reaching the text boxes without any error.
			if (!_processEvents)
				return;

			_processEvents = false;

			switch (e.PropertyName)
			{
				case "EffectiveDate": // RouteParametersModel.EffectiveDate
					// A null EffectiveDate formats as an empty string. ValidateEffectiveDate then
					// fails to parse it, so DateError is set and the route inputs are disabled.
					txtDate.Text = _routeParametersModel.EffectiveDate.ToString();
					ValidateEffectiveDate();
					break;
				case "RouteId": // RouteParametersModel.RouteId
					txtRouteId.Text = getRouteIdDisplayValue(_routeParametersModel.RouteId);
					break;
				case "FromMeasure": // model.FromMeasure
					SetFromMeasureTextBox();
					break;
				case "ToMeasure": // model.ToMeasure
					SetToMeasureTextBox();
					break;
				case "SourcePolyline":
					// Only a non-null polyline clears the calculate-button errors. A null polyline
					// leaves them showing.
					if (Model.SourcePolyline != null)
					{
						smallErrorProvider.SetError(btnCalculateFromM, null);
						smallErrorProvider.SetError(btnCalculateToM, null);
					}
					break;
			}
			// The guard at the top lets execution reach this point only when the flag was true, so
			// setting true restores it.
			_processEvents = true;
		}

		/// <summary>
		/// Most handlers call Controller without a null check. It must be assigned before the tool
		/// buttons, route-end buttons or whole-route checkbox are used.
		/// </summary>
		public RouteParametersController Controller { get; set; }

		public string DateError
		{
			get { return _dateError; }
			set
			{
				_dateError = value;
				// Unlike the other error setters, this one does not raise ValidationChangedEvent.
				// The date handlers raise it themselves after validating.
				errorProvider.SetError(txtDate, _dateError);
			}
		}

		public string RouteIdError
		{
			get { return _routeIdError; }
			set
			{
				_routeIdError = value;
				// An empty message removes the icon. Every assignment raises
				// ValidationChangedEvent, even when the text is unchanged.
				errorProvider.SetError(txtRouteId, _routeIdError);

				OnValidationChangedEvent();
			}
		}

		public string FromMeasureError
		{
			get { return _fromMeasureError; }
			set
			{
				_fromMeasureError = value;
				errorProvider.SetError(txtFromMeasure, _fromMeasureError);

				OnValidationChangedEvent();
			}
		}

		public string ToMeasureError
		{
			get { return _toMeasureError; }
			set
			{
				_toMeasureError = value;
				errorProvider.SetError(txtToMeasure, _toMeasureError);

				OnValidationChangedEvent();
			}
		}

		private string SelectFromMeasureToolError
		{
			get { return _selectFromMeasureToolError; }
			set
			{
				_selectFromMeasureToolError = value;
				smallErrorProvider.SetError(toolSelectFromMeasure, _selectFromMeasureToolError);

				OnValidationChangedEvent();
			}
		}

		public string ValidationError
		{
			// This returns the first non-empty message in this order: identify-tool message, date,
			// route ID, from measure, to measure. For example, with a valid date, route error "R"
			// and from-measure error "F", it returns "R". An empty string means every input
			// passed.
			get
			{
				if (!string.IsNullOrEmpty(_validationError))
				{
					return _validationError;
				}

				if (!string.IsNullOrEmpty(DateError))
				{
					return DateError;
				}

				if (!string.IsNullOrEmpty(RouteIdError))
				{
					return RouteIdError;
				}

				if (!string.IsNullOrEmpty(FromMeasureError))
				{
					return FromMeasureError;
				}

				if (!string.IsNullOrEmpty(ToMeasureError))
				{
					return ToMeasureError;
				}

				return "";
			}
		}

		public event EventHandler ValidationChangedEvent;
		/// <summary>
		/// Carries the result of the latest LockRoute call to RouteLockChangedEvent subscribers.
		/// </summary>
		public class RouteLockChangedEventArgs : EventArgs
		{
			public RouteLockChangedEventArgs (bool routeLocked) { RouteLocked = routeLocked; }

			public bool RouteLocked { get; private set; }
		}
		public delegate void RouteLockChangedEventHandler(object sender, RouteLockChangedEventArgs e);
		public event RouteLockChangedEventHandler RouteLockChangedEvent;

		protected void OnValidationChangedEvent()
		{
			if (ValidationChangedEvent != null)
			{
				// Subscribers receive null event args, so they must read the state from
				// ValidationError and not from e.
				ValidationChangedEvent(this, null);
			}
		}

		private void OnRouteLockChangedEvent(bool routeLocked)
		{
			if (RouteLockChangedEvent != null)
			{
				// This is raised after every lock attempt, whether the route was locked or
				// refused.
				RouteLockChangedEvent(this, new RouteLockChangedEventArgs(routeLocked));
			}
		}

		#endregion Methods

		#region Events

		private void DrawControlAtCurrentHeigth(Control control, ref int currentHeight)
		{
			// Visible controls are stacked downwards and hidden ones take no space. For example,
			// with currentHeight 0 and a visible 20-pixel control, that control gets Top 0 and
			// currentHeight becomes 20.
			if (control.Visible)
			{
				control.Top = currentHeight;
				currentHeight = currentHeight + control.Height;
			}
		}

		private void cbxUseWholeRoute_CheckedChanged(object sender, EventArgs e)
		{
			// Whole-route mode disables the measure inputs and the route box, because the route's
			// full range replaces typed measures. Unchecking only re-enables them and leaves the
			// filled measures in place.
			bool useWholeRoute = cbxUseWholeRoute.Checked;
			txtFromMeasure.Enabled = !useWholeRoute;
			txtToMeasure.Enabled = !useWholeRoute;
			cbxRecalibrateRouteDownstream.Enabled = !useWholeRoute;
			toolSelectFromMeasure.Enabled = !useWholeRoute;
			toolSelectToMeasure.Enabled = !useWholeRoute;
			btnCalculateFromM.Enabled = !useWholeRoute;
			btnCalculateToM.Enabled = !useWholeRoute;
			txtRouteId.Enabled = !useWholeRoute;
			if (useWholeRoute)
			{
				// Unchecking recalibrate fires its own handler, which writes false to the model.
				cbxRecalibrateRouteDownstream.Checked = false;
			}
			_routeParametersModel.IsUseWholeRoute = useWholeRoute;

			SetMeasureValuesForTheWholeRote(_routeParametersModel.RouteId);
		}

		private void SetMeasureValuesForTheWholeRote(string routeId)
		{
			// This does nothing unless whole-route mode is on and a route ID exists. Controller
			// fills both measures, so the measure errors are cleared afterwards.
			if (_routeParametersModel.IsUseWholeRoute)
			{
				if (!string.IsNullOrEmpty(routeId))
				{
					Controller.SetValuesForTheWholeRoute();

					if (IsDisplayMeasureGraphics)
					{
						//redraw the measure graphics
						string fromMeasureGraphicErrorMessage;
						Controller.DrawFromMeasureGraphic(_fromMeasureGraphicColor, _fromMeasureGraphicId, out fromMeasureGraphicErrorMessage);

						string toMeasureGraphicErrorMessage;
						Controller.DrawToMeasureGraphic(_toMeasureGraphicColor, _toMeasureGraphicId, out toMeasureGraphicErrorMessage);
					}

					//clear the flags for the measure errors
					FromMeasureError = null;
					ToMeasureError = null;
				}
			}
		}

		private void cbxRecalibrateRouteDownstream_CheckedChanged(object sender, EventArgs e)
		{
			if (_routeParametersModel != null)
			{
				_routeParametersModel.IsRecalibrateRouteDownstream = cbxRecalibrateRouteDownstream.Checked;
			}
		}

		private void txtDate_DoubleClick(object sender, EventArgs e)
		{
			// Events are off so that setting the picker does not re-enter
			// dateTimePicker_ValueChanged. The finally block turns them back on even if a step
			// throws.
			_processEvents = false;
			try
			{
				DateError = null;
				DateTime now = DateTime.Now;
				var toDay = new DateTime(now.Year, now.Month, now.Day);
				// Today's date at midnight is written with the current culture, and
				// ValidateEffectiveDate parses it back with the same culture, so the value
				// round-trips.
				txtDate.Text = toDay.ToString();
				dateTimePicker.Value = toDay;
				Model.EffectiveDate = toDay;
				_highwayDataManagementExtension.TemporalDate = toDay;
				ValidateEffectiveDate();

				OnValidationChangedEvent();
			}
			finally
			{
				_processEvents = true;
			}
		}

		private void txtDate_TextChanged(object sender, EventArgs e)
		{
			if (!_processEvents)
			{
				return;
			}
			_processEvents = false;

			try
			{
				// This runs on every keystroke. While the text does not parse, the model and
				// extension dates are null and the route inputs stay disabled.
				ValidateEffectiveDate();

				OnValidationChangedEvent();
			}
			finally
			{
				_processEvents = true;
			}
		}

		private void dateTimePicker_ValueChanged(object sender, EventArgs e)
		{
			if (!_processEvents)
			{
				return;
			}
			_processEvents = false;

			try
			{
				DateError = null;
				// The time part is dropped, so a picker value at 14:30 is stored as the same day
				// at 00:00.
				var date = new DateTime(dateTimePicker.Value.Year, dateTimePicker.Value.Month, dateTimePicker.Value.Day);
				txtDate.Text = date.ToString();
				Model.EffectiveDate = date;
				_highwayDataManagementExtension.TemporalDate = date;
				ValidateEffectiveDate();

				OnValidationChangedEvent();
			}
			finally
			{
				_processEvents = true;
			}
		}

		private void ValidateEffectiveDate()
		{
			DateTime date;
			bool isEffectiveDateOk = DateTime.TryParse(txtDate.Text, out date);
			if (isEffectiveDateOk)
			{
				DateError = null;
				// DateTimePicker.Value throws ArgumentOutOfRangeException outside MinDate to
				// MaxDate. A parsed date outside that range is still stored in the model, but the
				// picker keeps its old value.
				if (dateTimePicker.MinDate <= date && date <= dateTimePicker.MaxDate)
					dateTimePicker.Value = date;
				// Model and extension are null-checked because this also runs from the
				// constructor, before either exists.
				if (Model != null)
					Model.EffectiveDate = date;
				if (_highwayDataManagementExtension != null)
					_highwayDataManagementExtension.TemporalDate = date;
			}
			else
			{
				DateError = ESRI.Solutions.AdvancedLRS.UI.Properties.Resources.InvalidDate;
				if (Model != null)
					Model.EffectiveDate = null;
				if (_highwayDataManagementExtension != null)
					_highwayDataManagementExtension.TemporalDate = null;
			}

			// Only the route-ID inputs follow the date directly. The measure inputs also need the
			// current route to be locked, which is checked inside SetControlsEnabled.
			SetControlsEnabled(isEffectiveDateOk, true);
		}

		internal void SetControlsEnabled(bool enabled, bool routeIdOnly)
		{
			// In routeIdOnly mode the route-ID inputs follow enabled exactly. The measure inputs
			// are enabled only when the route is locked as well. For example, with a valid date
			// and route R1 not in _lockedRoutes, the route box is enabled and the measure inputs
			// are disabled.
			if (routeIdOnly)
			{
				txtRouteId.Enabled = enabled;
				toolSelectRoute.Enabled = enabled;
				btnOpenRouteIdForm.Enabled = enabled;

				var routeId = this.getRouteId();
				enabled = enabled && _lockedRoutes.Contains(routeId);

				txtFromMeasure.Enabled = enabled;
				txtToMeasure.Enabled = enabled;
				cbxRecalibrateRouteDownstream.Enabled = enabled;
				cbxUseWholeRoute.Enabled = enabled;
				toolSelectFromMeasure.Enabled = enabled;
				toolSelectToMeasure.Enabled = enabled;
				btnCalculateFromM.Enabled = enabled;
				btnCalculateToM.Enabled = enabled;
			}
			else
			{
				// Outside routeIdOnly mode the route-ID inputs are only ever switched on, never
				// off, so after a refused lock the user can still pick another route.
				if (!txtRouteId.Enabled)
				{
					txtRouteId.Enabled = enabled;
					toolSelectRoute.Enabled = enabled;
					btnOpenRouteIdForm.Enabled = enabled;
				}

				txtFromMeasure.Enabled = enabled;
				txtToMeasure.Enabled = enabled;
				cbxRecalibrateRouteDownstream.Enabled = enabled;
				cbxUseWholeRoute.Enabled = enabled;
				toolSelectFromMeasure.Enabled = enabled;
				toolSelectToMeasure.Enabled = enabled;
				btnCalculateFromM.Enabled = enabled;
				btnCalculateToM.Enabled = enabled;
			}

			// Whole-route mode always wins, so the measure inputs stay disabled whatever the lock
			// or date state is.
			if (cbxUseWholeRoute.Checked)
			{
				txtFromMeasure.Enabled = false;
				txtToMeasure.Enabled = false;
				cbxRecalibrateRouteDownstream.Enabled = false;
				toolSelectFromMeasure.Enabled = false;
				toolSelectToMeasure.Enabled = false;
				btnCalculateFromM.Enabled = false;
				btnCalculateToM.Enabled = false;
			}
		}

		private void txtRouteId_TextChanged(object sender, EventArgs e)
		{
			if (!_processEvents)
				return;

			_processEvents = false;
			// Blank text leaves the model's previous route ID unchanged. The lock check waits
			// until the box is validated.
			string routeId = getRouteId();
			if (!string.IsNullOrWhiteSpace(routeId))
			{
				_validationError = string.Empty;
				_routeParametersModel.RouteId = routeId;
			}

			OnValidationChangedEvent();

			// The autocomplete list is refreshed while events are off, so list changes cannot
			// re-enter this handler.
			if (_lookupSelection != null)
				_lookupSelection.RefreshAutoCompleteList(txtRouteId);
			_processEvents = true;
		}

		private void txtRouteId_Validating(object sender, CancelEventArgs e)
		{
			string errorMessage;
			string routeId = getRouteId();
			// The general validator always runs first. The reassign-route case then replaces its
			// result and its error message.
			bool isValid = RouteUtils.ValidateInputRouteId(_highwayDataManagementExtension, routeId, out errorMessage);
			// The reassign target (the box whose measure graphics are hidden) may be a route still to be made.
			if (_activityType == ActivityTypes.ReassignRoute && !IsDisplayMeasureGraphics)
				isValid = RouteUtils.ValidateInputRouteIdReassignRoute(_highwayDataManagementExtension, routeId, out errorMessage);

			// The error is reset before each check, and e.Cancel is never set, so focus can leave
			// the box even when the ID is invalid.
			RouteIdError = "";
			if (!isValid)
			{
				if (_activityType == ActivityTypes.RetireRoute && !string.IsNullOrEmpty(routeId) && !IsDisplayMeasureGraphics)
					isValid = true; // normal validation for 'retire route' tool
				else
					RouteIdError = errorMessage;
			}
			if (isValid && string.IsNullOrEmpty(RouteIdError))
			{
				// The lookup table check only runs for single-field networks, which are the only
				// ones that use a lookup table here.
				List<NetworkFieldName> fieldNames = _network.GetRouteFieldNames(null);
				if (fieldNames != null && fieldNames.Count == 1)
				{
					isValid = SetErrorWhenLookupTableIsNotAccessible(fieldNames[0]);
				}
			}

			if (isValid)
			{
				bool culdeSac;
				var routeLocked = UserInputForActivityFormHelper.LockRoute(this, _lockedRoutes, _lrs, _network, routeId, out culdeSac);
				// Clearing the text fires TextChanged with blank text, which does not update the
				// model, so the model's route ID is cleared explicitly here.
				if (!routeLocked || culdeSac)
				{
					txtRouteId.Text = string.Empty;
					Model.RouteId = string.Empty;
				}
				SetControlsEnabled(routeLocked, false);
				OnRouteLockChangedEvent(routeLocked);
			}
		}

		#region ToolButton Event Handlers

		private enum ActiveTool
		{
			None,
			SelectRoute,
			SelectFromMeasure,
			SelectToMeasure
		}

		private void toolSelectRoute_Click(object sender, EventArgs e)
		{
			// Without an effective date the click is ignored. No message is set here.
			if (!_routeParametersModel.EffectiveDate.HasValue)
			{
				return; // date required, but the message should already be set ...
			}

			Controller.ActivateSelectRouteTool();

			_activeTool = ActiveTool.SelectRoute;
			toolSelectRoute.IsActive = true;
			toolSelectFromMeasure.IsActive = false;
			toolSelectToMeasure.IsActive = false;
		}

		private void SelectRouteToolDeactivated(object sender, EventArgs e)
		{
			// The state is reset only when this control's route button is active, so identify-tool
			// state is left alone.
			if (toolSelectRoute.IsActive)
			{
				toolSelectRoute.IsActive = false;
				_activeTool = ActiveTool.None;
			}
		}

		private void RouteSelectionChanged(object sender, RouteSelectionChangedEventArgs e)
		{
			//Clear out error (message set later if route not valid)
			RouteIdError = null;

			if (e == null || _activeTool != ActiveTool.SelectRoute)
			{
				return;
			}
			if (!_processEvents)
				return;

			try
			{
				string routeId = null;
				// A selection without an ID shows the event's message. The lock is still attempted
				// with a null ID, and the box is then cleared.
				if (e.RouteId == null)
				{
					RouteIdError = e.Message;
				}
				else
				{
					routeId = e.RouteId;
				}

				bool culdeSac;
				var routeLocked = UserInputForActivityFormHelper.LockRoute(this, _lockedRoutes, _lrs, _network, routeId, out culdeSac);
				if (!routeLocked || culdeSac)
				{
					routeId = string.Empty;
				}

				// The model is updated while events are still on, so its PropertyChanged handler
				// can refresh the box. The assignment below, made with events off, writes the
				// display value without TextChanged writing it back to the model.
				Model.RouteId = routeId;
				SetMeasureValuesForTheWholeRote(routeId);

				_processEvents = false;
				txtRouteId.Text = getRouteIdDisplayValue(routeId);
				_routeIdValues = e.RouteIdValues;
				SetControlsEnabled(routeLocked, false);
				OnRouteLockChangedEvent(routeLocked);
				OnValidationChangedEvent();
			}
			finally
			{
				_processEvents = true;
			}
		}

		private void txtFromMeasure_TextChanged(object sender, EventArgs e)
		{
			// The error is cleared before the guard, so programmatic text changes also remove the
			// icon. SetFromMeasureTextBox sets it again afterwards when the value is missing.
			FromMeasureError = null;

			if (!_processEvents)
				return;

			_processEvents = false;
			double measure;
			// For example, "12.5" stores 12.5. Empty text, "abc" or "NaN" stores NaN and shows the
			// not-set error, because a parsed NaN is rejected as well.
			bool measureValueFound = double.TryParse(txtFromMeasure.Text, out measure);
			if (measureValueFound && !measure.IsNaNOrInfinity())
			{
				_routeParametersModel.FromMeasure = measure;
				FromMeasureError = null;

				double otherMeasure;
				// A to-measure error clears only if the to text also parses to a finite number.
				// This includes an error that came from a graphic draw.
				if (ToMeasureError != null && double.TryParse(txtToMeasure.Text, out otherMeasure) && !otherMeasure.IsNaNOrInfinity())
					ToMeasureError = null;
			}
			else
			{
				_routeParametersModel.FromMeasure = double.NaN;
				FromMeasureError = Resources.FromMeasureNotSetOrNotNumber;
			}

			UpdateFromMeasureGraphic();
			_processEvents = true;
		}

		private void txtFromMeasure_Leave(object sender, EventArgs e)
		{
			// On leaving the box, the text is rewritten from the model value's default ToString,
			// so "12.50" becomes "12.5". Invalid text is left as typed.
			if (_processEvents && !_routeParametersModel.FromMeasure.IsNaNOrInfinity())
			{
				//If value is not double then the measure controller will handle it
				_processEvents = false;
				txtFromMeasure.Text = _routeParametersModel.FromMeasure.ToString();
				_processEvents = true;
			}
		}

		private void txtToMeasure_TextChanged(object sender, EventArgs e)
		{
			ToMeasureError = null;

			if (!_processEvents)
				return;

			_processEvents = false;
			double measure;
			bool measureValueFound = double.TryParse(txtToMeasure.Text, out measure);
			if (measureValueFound && !measure.IsNaNOrInfinity())
			{
				// For example, "7" stores 7.0 in the model. Text that fails to parse, or parses to
				// NaN or infinity, stores NaN and shows the to-measure error.
				_routeParametersModel.ToMeasure = measure;
				ToMeasureError = null;

				double otherMeasure;
				if (FromMeasureError != null && double.TryParse(txtFromMeasure.Text, out otherMeasure) && !otherMeasure.IsNaNOrInfinity())
					FromMeasureError = null;
			}
			else
			{
				_routeParametersModel.ToMeasure = double.NaN;
				ToMeasureError = Resources.ToMeasureIsNotSetOrNotANumber;
			}

			UpdateToMeasureGraphic();
			_processEvents = true;
		}

		private void txtToMeasure_Leave(object sender, EventArgs e)
		{
			// On leaving, the text is rewritten from the model's ToMeasure with its default
			// ToString. Invalid text is left as typed.
			if (_processEvents && !_routeParametersModel.ToMeasure.IsNaNOrInfinity())
			{
				//If value is not double then the measure controller will handle it
				_processEvents = false;
				txtToMeasure.Text = _routeParametersModel.ToMeasure.ToString();
				_processEvents = true;
			}
		}

		private void UpdateFromMeasureGraphic()
		{
			// Centerline activities never draw measure graphics.
			if (_activityType == RouteParametersActivities.Centerline) return;
			if (!IsDisplayMeasureGraphics) return;

			string errorMessage;
			// The graphic is redrawn on every change. A failure becomes the measure error only
			// when TreatMissingMeasureGraphicsAsError is set.
			Controller.DrawFromMeasureGraphic(_fromMeasureGraphicColor, _fromMeasureGraphicId, out errorMessage);
			if (TreatMissingMeasureGraphicsAsError && !string.IsNullOrEmpty(errorMessage))
			{
				FromMeasureError = errorMessage;
			}
		}

		private void UpdateToMeasureGraphic()
		{
			// The same rules as the from-measure graphic apply: no graphics for Centerline and
			// none when display is off.
			if (_activityType == RouteParametersActivities.Centerline) return;
			if (!IsDisplayMeasureGraphics) return;

			string errorMessage;
			// An empty errorMessage leaves any existing ToMeasureError in place.
			Controller.DrawToMeasureGraphic(_toMeasureGraphicColor, _toMeasureGraphicId, out errorMessage);
			if (TreatMissingMeasureGraphicsAsError && !string.IsNullOrEmpty(errorMessage))
			{
				ToMeasureError = errorMessage;
			}
		}

		private void toolSelectFromMeasure_Click(object sender, EventArgs e)
		{
			// The button becomes active only if the identify tool actually started, so a missing
			// date or route leaves every tool button inactive.
			if (SetIdentifyMToolActive())
			{
				_activeTool = ActiveTool.SelectFromMeasure;

				toolSelectRoute.IsActive = false;
				toolSelectFromMeasure.IsActive = true;
				toolSelectToMeasure.IsActive = false;
			}
		}

		private void toolSelectToMeasure_Click(object sender, EventArgs e)
		{
			if (SetIdentifyMToolActive())
			{
				// Only one of the three buttons shows as active at a time.
				_activeTool = ActiveTool.SelectToMeasure;

				toolSelectRoute.IsActive = false;
				toolSelectFromMeasure.IsActive = false;
				toolSelectToMeasure.IsActive = true;
			}
		}

		/// <summary>
		/// Enables the Find Measure on Route Tool. 
		/// </summary>
		/// <returns>true of false</returns>
		private bool SetIdentifyMToolActive()
		{
			// A failure is reported through _validationError. That message shows no icon but comes
			// first in ValidationError.
			if (!_routeParametersModel.EffectiveDate.HasValue)
			{
				_validationError = Resources.DateRequiredToIdentifyMeasureValue;
				OnValidationChangedEvent();
				return false;
			}

			string routeId = getRouteId();
			if (string.IsNullOrWhiteSpace(routeId))
			{
				_validationError = Resources.RouteIdRequiredToIdentifyMeasureValue;
				OnValidationChangedEvent();
				return false;
			}

			_validationError = string.Empty;

			// The route ID must be stored on the extension before the tool starts, so the tool
			// knows which route to identify measures on.
			_highwayDataManagementExtension.RouteIdForIdentify = routeId;
			Controller.ActivateIdentifyMTool();
			return true;
		}

		private void IdentifyMToolIsDeactivated(object sender, EventArgs e)
		{
			// Both measure buttons are reset together, because they share one identify tool.
			if (toolSelectFromMeasure.IsActive || toolSelectToMeasure.IsActive)
			{
				toolSelectFromMeasure.IsActive = false;
				toolSelectToMeasure.IsActive = false;
				_activeTool = ActiveTool.None;
			}
		}

		private void MValueIdentified(object sender, MeasureIdentifiedEventArgs e)
		{
			if (e == null)
			{
				// The MeasureIdentified should always have a list containing at least one measure.
				return;
			}

			bool enabled = _processEvents;
			// Events stay off while the model changes. The model's PropertyChanged handler then
			// ignores the change, so the text boxes are set explicitly here.
			_processEvents = false;

			switch (_activeTool)
			{
				case ActiveTool.SelectFromMeasure:
					if (!e.Measures.IsEmpty())
					{
						// The from field takes the smallest identified measure and the to field
						// takes the largest. For measures 5.2 and 3.1, from becomes 3.1 and to
						// becomes 5.2.
						_routeParametersModel.FromMeasure = e.Measures.OrderBy(m => m).First();
					}
					// This runs even when no measures came back, so the from box and its error are
					// refreshed from the current model value.
					SetFromMeasureTextBox();
					UpdateFromMeasureGraphic();
					break;
				case ActiveTool.SelectToMeasure:
					if (!e.Measures.IsEmpty())
					{
						_routeParametersModel.ToMeasure = e.Measures.OrderBy(m => m).Last();
						SetMeasureTextBox(txtToMeasure, _routeParametersModel.ToMeasure);
					}
					UpdateToMeasureGraphic();
					break;
			}

			_processEvents = enabled;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Unsubscribing from the model and the extension stops them calling into the
				// disposed control.
				if (_routeParametersModel != null)
				{
					_routeParametersModel.PropertyChanged -= RouteParametersModel_PropertyChanged;
					_routeParametersModel = null;
				}
				if (_highwayDataManagementExtension != null)
				{
					ManageEventListeners(false);
					_highwayDataManagementExtension = null;
				}
				if (components != null)
					components.Dispose();
			}
			// This runs even when disposing is false: if a tool started here is still active, the
			// application's current tool is cleared.
			if ((_application != null) && (_activeTool != ActiveTool.None))
			{
				_application.CurrentTool = null;
				_activeTool = ActiveTool.None;
			}
			base.Dispose(disposing);
		}

		#endregion ToolButton Event Handlers

		/// <summary>
		/// Opens the RouteIdsInputForm to input multi-field routeIds.
		/// </summary>
		private void btnOpenRouteIDForm_Click(object sender, EventArgs e)
		{
			// The dialog edits the multi-field ID of the route box.
			ShowRouteIdsInputForm(txtRouteId);
		}

		private void ShowRouteIdsInputForm(TextBox textBoxX)
		{
			// The route box's icon is cleared before the dialog opens, and nothing is raised for
			// the cleared error. For a single-field network, nothing else happens.
			errorProvider.SetError(textBoxX, "");

			if (_network.RouteFieldNamesCount > 1)
			{
				var form = new MultipleRouteIdFieldsInputForm(_highwayDataManagementExtension, _network, _routeIdValues, textBoxX.Text);
				// The dialog is owned by the process's main window rather than by this control.
				IWin32Window window = new Win32WindowWrapper(Process.GetCurrentProcess().MainWindowHandle);

				if (form.ShowDialog(window) == DialogResult.OK)
				{
					_routeIdValues = form.RouteIdValues;

					// The network joins the per-field values into a single route ID string.
					var routeId = _network.GetRouteId(_routeIdValues);

					bool culdeSac;
					var routeLocked = UserInputForActivityFormHelper.LockRoute(this, _lockedRoutes, _lrs, _network, routeId, out culdeSac);
					if (!routeLocked || culdeSac)
					{
						 routeId = string.Empty;
						 _routeIdValues = null;
					}

					// This assignment runs TextChanged with events on. If the ID was refused and
					// cleared, that handler leaves the model unchanged, so the model is set
					// explicitly below.
					textBoxX.Text = routeId;
					Model.RouteId = routeId;

					SetControlsEnabled(routeLocked, false);
					OnRouteLockChangedEvent(routeLocked);
				}
			}
		}

		public void ClearModelAndUI()
		{
			// Events stay off so the cleared text does not revalidate. Error icons, locked routes
			// and the checkboxes are left as they are, and Model must not be null.
			_processEvents = false;
			Model.EffectiveDate = null;
			Model.RouteId = "";
			Model.FromMeasure = double.NaN;
			Model.ToMeasure = double.NaN;

			txtDate.Text = "";
			txtRouteId.Text = "";
			txtFromMeasure.Text = "";
			txtToMeasure.Text = "";

			_processEvents = true;
		}

		private void SetMeasureTextBox(TextBox textBox, double measure)
		{
			// NaN or infinity shows an empty box. Any other value uses the network's measure
			// format, so _network must already be loaded.
			if (measure.IsNaNOrInfinity())
			{
				textBox.Text = null;
				return;
			}

			textBox.Text = measure.ToString(_network.GetMeasureFormat());
		}

		private void SetFromMeasureTextBox()
		{
			SetMeasureTextBox(txtFromMeasure, _routeParametersModel.FromMeasure);
			// The error follows the model value, not the text, so a NaN model value always shows
			// the from-measure error.
			if (_routeParametersModel.FromMeasure.IsNaNOrInfinity())
				FromMeasureError = Resources.FromMeasureNotSetOrNotNumber;
			else
				FromMeasureError = null;
		}

		private void SetToMeasureTextBox()
		{
			SetMeasureTextBox(txtToMeasure, _routeParametersModel.ToMeasure);
			// Like the from-measure version, the error here follows the model's ToMeasure and not
			// the text in the box.
			if (_routeParametersModel.ToMeasure.IsNaNOrInfinity())
				ToMeasureError = Resources.ToMeasureIsNotSetOrNotANumber;
			else
				ToMeasureError = null;
		}

		private string getRouteId()
		{
			// With a lookup table, the box holds a display value that GetKeyValue turns back into
			// the route key. Without one, the text itself is the key.
			return _lookupSelection == null ? txtRouteId.Text :	_lookupSelection.GetKeyValue(txtRouteId.Text);
		}

		private string getRouteIdDisplayValue(string routeId)
		{
			// This is the inverse of getRouteId. It is used whenever a model route key is shown in
			// the box.
			return _lookupSelection == null ? routeId : _lookupSelection.GetDisplayValue(routeId);
		}

		private bool SetErrorWhenLookupTableIsNotAccessible(NetworkFieldName networkFieldName)
		{
			bool isError;
			// This returns false only for a configured lookup table that cannot be opened, after
			// setting RouteIdError. An unconfigured or accessible table returns true.
			if (IsLookupTableSetButNotAccessible(networkFieldName, out isError))
			{
				//Causes problems for invalid route but user should know table is not accessable so leave in for now
				RouteIdError = Resources.CannotAccessLookupTable;
				return false;
			}

			return true;
		}

		private bool IsLookupTableSetButNotAccessible(NetworkFieldName networkFieldName, out bool isError)
		{
			// This returns true only when both the key field and the table name are set and
			// GetLookupTable returns null. isError is true when a display field is configured or
			// any-value input is not allowed.
			isError = false;

			//The table is not set
			if (networkFieldName == null || string.IsNullOrEmpty(networkFieldName.LookupKeyField) || string.IsNullOrEmpty(networkFieldName.LookupTableName))
				return false;

			//The table is accessible
			if (networkFieldName.GetLookupTable(_lrs.FeatureWorkspace) != null)
				return false;

			//Error when there is no access and when we are not allowing any value
			isError = (!string.IsNullOrEmpty(networkFieldName.LookupDisplayField) || !networkFieldName.AllowAnyLookupValue);
			return true;
		}

		#region Calculate Measure

		#region btnFromRouteStart_Click

		/// <summary>
		/// btnFromRouteStart_Click
		/// </summary>
		/// <remarks>
		/// This function is invoked when the '<<' button clicked.
		/// </remarks>
		private void btnFromRouteStart_Click(System.Object sender, System.EventArgs e)
		{
			// The route's start and end measures are read at the current effective date, and the
			// start measure goes into the from field. The from graphic is then redrawn without
			// checking IsDisplayMeasureGraphics.
			try
			{
				HighwayDataManagementExtension extObj = _application.GetHighwaysToolsSharedExt() as HighwayDataManagementExtension;

				if (extObj != null)
				{
					if (string.IsNullOrWhiteSpace(_routeParametersModel.RouteId) == false)
					{
						double toMeasure;
						double fromMeasure;
						CoreRouteUtils.GetRouteStartEndMeasures(extObj.PersistedNetworkFeatureClass, extObj.Lrs, extObj.Network, _routeParametersModel.RouteId,
																			_routeParametersModel.EffectiveDate, out fromMeasure, out toMeasure);
						_routeParametersModel.FromMeasure = fromMeasure;
					}
				}

				string errorMessage;
				Controller.DrawFromMeasureGraphic(FromMeasureGraphicColor, FromMeasureGraphicId, out errorMessage);
			}
			catch (Exception ex)
			{
			}
		}

		#endregion

		#region btnFromRouteEnd_Click

		/// <summary>
		/// btnFromRouteEnd_Click
		/// </summary>
		/// <remarks>
		/// This function is invoked when the '>>' button clicked.
		/// </remarks>
		private void btnFromRouteEnd_Click(object sender, EventArgs e)
		{
			// The route's end measure is written into the from field. With a blank route ID the
			// model is unchanged, but the graphic is still redrawn.
			try
			{
				HighwayDataManagementExtension extObj = _application.GetHighwaysToolsSharedExt() as HighwayDataManagementExtension;

				if (extObj != null)
				{
					if (string.IsNullOrWhiteSpace(_routeParametersModel.RouteId) == false)
					{
						double toMeasure;
						double fromMeasure;
						CoreRouteUtils.GetRouteStartEndMeasures(extObj.PersistedNetworkFeatureClass, extObj.Lrs, extObj.Network, _routeParametersModel.RouteId,
																			_routeParametersModel.EffectiveDate, out fromMeasure, out toMeasure);
						_routeParametersModel.FromMeasure = toMeasure;
					}
				}

				string errorMessage;
				Controller.DrawFromMeasureGraphic(FromMeasureGraphicColor, FromMeasureGraphicId, out errorMessage);
			}
			catch (Exception ex)
			{
			}
		}

		#endregion

		#region btnToRouteStart_Click

		/// <summary>
		/// btnToRouteStart_Click
		/// </summary>
		/// <remarks>
		/// This function is invoked when the '<<' button clicked.
		/// </remarks>
		private void btnToRouteStart_Click(object sender, EventArgs e)
		{
			// The route's start measure goes into the to field, followed by a redraw of the to
			// graphic.
			try
			{
				HighwayDataManagementExtension extObj = _application.GetHighwaysToolsSharedExt() as HighwayDataManagementExtension;

				if (extObj != null)
				{
					if (string.IsNullOrWhiteSpace(_routeParametersModel.RouteId) == false)
					{
						double toMeasure;
						double fromMeasure;
						CoreRouteUtils.GetRouteStartEndMeasures(extObj.PersistedNetworkFeatureClass, extObj.Lrs, extObj.Network, _routeParametersModel.RouteId,
																			_routeParametersModel.EffectiveDate, out fromMeasure, out toMeasure);
						_routeParametersModel.ToMeasure = fromMeasure;
					}
				}

				string errorMessage;
				Controller.DrawToMeasureGraphic(ToMeasureGraphicColor, ToMeasureGraphicId, out errorMessage);
			}
			catch (Exception ex)
			{
			}
		}

		#endregion

		#region btnToRouteEnd_Click

		/// <summary>
		/// btnToRouteEnd_Click
		/// </summary>
		/// <remarks>
		/// This function is invoked when the '>>' button clicked.
		/// </remarks>
		private void btnToRouteEnd_Click(object sender, EventArgs e)
		{
			// The route's end measure goes into the to field, followed by a redraw of the to
			// graphic.
			try
			{
				HighwayDataManagementExtension extObj = _application.GetHighwaysToolsSharedExt() as HighwayDataManagementExtension;

				if (extObj != null)
				{
					if (string.IsNullOrWhiteSpace(_routeParametersModel.RouteId) == false)
					{
						double toMeasure;
						double fromMeasure;
						CoreRouteUtils.GetRouteStartEndMeasures(extObj.PersistedNetworkFeatureClass, extObj.Lrs, extObj.Network, _routeParametersModel.RouteId,
																			_routeParametersModel.EffectiveDate, out fromMeasure, out toMeasure);
						_routeParametersModel.ToMeasure = toMeasure;
					}
				}

				string errorMessage;
				Controller.DrawToMeasureGraphic(ToMeasureGraphicColor, ToMeasureGraphicId, out errorMessage);
			}
			catch (Exception ex)
			{
			}
		}

		#endregion

		public delegate void MeasureCalculateEventHandler(object sender, MeasureCalculateEventArgs e);
		/// <summary>
		/// Subscribers may do their own calculation and set Handled to skip the built-in one.
		/// IsFromMeasure tells them which button was pressed.
		/// </summary>
		public class MeasureCalculateEventArgs : EventArgs
		{
			public MeasureCalculateEventArgs(bool isFromMeasure)
			{
				IsFromMeasure = isFromMeasure;
			}

			public bool Handled { get; set; }
			public bool IsFromMeasure { get; private set; }
		}
		public event MeasureCalculateEventHandler MeasureCalculate;

		#region btnCalculateFromM_Click

		private void btnCalculateFromM_Click(object sender, EventArgs e)
		{
			// Allow implementing event to use custom code
			if (MeasureCalculate != null)
			{
				// If several subscribers are attached, args.Handled holds whatever the last one
				// left in it.
				MeasureCalculateEventArgs args = new MeasureCalculateEventArgs(true);
				MeasureCalculate(this, args);
				if (args.Handled)
					return;
			}

			if (Controller == null)
				return;

			// A NaN or infinite length means there is no usable selected geometry. The button
			// shows the NoSelectedGeometryError message instead.
			var length = Controller.GetSelectedGeometryLengthInNetworkUnits(_highwayDataManagementExtension);
			if (length.IsNaNOrInfinity())
			{
				smallErrorProvider.SetError(btnCalculateFromM, _noSelectedGeometryError);
				return;
			}

			switch (_activityType)
			{
				case RouteParametersActivities.AddRange:
				case ActivityTypes.RetireRoute:
				case RouteParametersActivities.Direction:
				case RouteParametersActivities.RetireRange:
					// With the to box empty, the range starts at 0, so a length of 2.5 gives from
					// 0 and to 2.5. Otherwise from is calculated back from the existing to value.
					// The decision reads the box text, not the model.
					if (string.IsNullOrEmpty(txtToMeasure.Text))
					{
						_routeParametersModel.FromMeasure = 0.0;
						_routeParametersModel.ToMeasure = length;
					}
					else
					{
						Controller.CalculateFromBasedOnTo(length);
					}
					break;
				case RouteParametersActivities.Centerline:
					// Centerline calculates only when a to value is present. Activities not listed
					// here, such as AddRoute, do nothing.
					if (!string.IsNullOrEmpty(txtToMeasure.Text))
					{
						Controller.CalculateFromBasedOnTo(length);
					}
					break;
			}
		}

		#endregion btnCalculateFromM_Click

		#region btnCalculateToM_Click

		private void btnCalculateToM_Click(object sender, EventArgs e)
		{
			// Allow implementing event to use custom code
			if (MeasureCalculate != null)
			{
				MeasureCalculateEventArgs args = new MeasureCalculateEventArgs(false);
				MeasureCalculate(this, args);
				if (args.Handled)
					return;
			}

			if (Controller == null)
				return;

			var length = Controller.GetSelectedGeometryLengthInNetworkUnits(_highwayDataManagementExtension);
			if (length.IsNaNOrInfinity())
			{
				smallErrorProvider.SetError(btnCalculateToM, _noSelectedGeometryError);
				return;
			}

			switch (_activityType)
			{
				case RouteParametersActivities.AddRange:
				case ActivityTypes.RetireRoute:
				case RouteParametersActivities.Direction:
				case RouteParametersActivities.RetireRange:
					// This mirrors the from-measure button. An empty from box gives 0 and the
					// length, and otherwise to is calculated forward from the existing from value.
					if (string.IsNullOrEmpty(txtFromMeasure.Text))
					{
						_routeParametersModel.FromMeasure = 0.0;
						_routeParametersModel.ToMeasure = length;
					}
					else
					{
						Controller.CalculateToBasedOnFrom(length);
					}
					break;
				case RouteParametersActivities.Centerline:
					// For Centerline, to is calculated only when the from box has text. Other
					// activities are left unchanged.
					if (!string.IsNullOrEmpty(txtFromMeasure.Text))
					{
						Controller.CalculateToBasedOnFrom(length);
					}
					break;
			}
		}

		#endregion btnCalculateToM_Click

		#region FromToolTip

		private void txtFromMeasure_MouseEnter(object sender, EventArgs e)
		{
		}

		private void txtFromMeasure_MouseLeave(object sender, EventArgs e)
		{
		}

		#endregion FromToolTip

		#region ToToolTip

		private void txtToMeasure_MouseEnter(object sender, EventArgs e)
		{
		}

		private void txtToMeasure_MouseLeave(object sender, EventArgs e)
		{
		}

		#endregion ToToolTip

		#endregion Calculate Measure

		#endregion Events
	}
}
