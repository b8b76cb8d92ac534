/*
 * Shows a dialog in which the user adds or edits a calibration point (a measure at a point) on one
 * route of a network, then hands the values back to the caller through read-only properties. The
 * constructor resolves the shared highways extension and its Lrs, subscribes to the editor's
 * stop-editing event, and calls Init, which fills the controls while _formLoading suppresses
 * load-time reactions. Text-change handlers give live date and measure feedback through
 * SetStatusMsg, which writes both the status bar and the error icon. OK runs InputValidationOnOk,
 * locks the route and only then closes with DialogResult.OK. Stopping the edit session, Cancel, or
 * closing detaches the editor listener.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.UI;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.UI.Utils;
using ESRI.Solutions.RoadsAndHighways.Core;
using ESRI.Solutions.RoadsAndHighways.UI.ExtensionMethods;
using ESRI.Solutions.RoadsAndHighways.UI.Extension;
using ESRI.Solutions.RoadsAndHighways.UI.Utils;
using ESRI.Solutions.RoadsAndHighways.UI.HelperClasses;
using ESRI.Solutions.RoadsAndHighways.UI.Properties;
using LrsUIResources = ESRI.Solutions.AdvancedLRS.UI.Properties.Resources;
using SafeNativeMethods = ESRI.Solutions.RoadsAndHighways.UI.HelperClasses.SafeNativeMethods;


namespace ESRI.Solutions.RoadsAndHighways.UI.Forms
{
    public partial class EditCalibrationPointForm : Form
    {
        #region Member Variables

        /// <summary>
        /// Kept for the editor lookup in InitEventListeners and for the window handle used to give
        /// focus back to the main window on close.
        /// </summary>
        readonly IApplication _application;
        readonly HighwayDataManagementExtension _ext;
        readonly Lrs _lrs;
        /// <summary>
        /// Set in Init and read by nearly every handler, so Init must run before any of them fire.
        /// </summary>
        private Network _network;
        /// <summary>
        /// Geometry of the calibration point; it is only passed to the monotonicity check on OK.
        /// </summary>
        private IPoint _point;
        private bool _formLoading;
        /// <summary>
        /// Component values from the multi-field route ID dialog, passed back into it so a second
        /// opening starts from the previous entries.
        /// </summary>
        private List<string> _routeIdValues;
        /// <summary>
        /// Non-null only when the network has exactly one route field with a lookup table, in which
        /// case the route ID box shows display values that RouteIdText maps back to keys.
        /// </summary>
        private LookupSelection _lookupSelection;
        /// <summary>
        /// Filled by UserInputForActivityFormHelper.LockRoute when OK succeeds.
        /// </summary>
        private readonly HashSet<string> _lockedRoutes = new HashSet<string>(); //Routes we need to unlock before leaving edit form


        #endregion

        /// <summary>
        /// The id of the network that the route belongs to.
        /// </summary>
        public int NetworkId
        {
            // -1 signals that Init has not yet assigned a network.
            get { return _network != null ? _network.NetworkId : -1; }
        }

        /// <summary>
        /// The measure of the calibration point.
        /// </summary>
        public double Measure
        {
            get
            {
                // Reads the text box directly; unparsable text yields 0 rather than an error, so
                // callers rely on OK having validated it first.
                double measure;
                return (double.TryParse(txtMeasure.Text, out measure)) ? measure : 0;
            }
        }

        /// <summary>
        /// The start date of the route. Null if there is no start date
        /// </summary>
        public DateTime? FromDate
        {
            get
            {
                // Uses DateTime.TryParse with the current culture, while validation uses
                // GlobalizationHelper.TryParse; blank or unparsable text gives null.
                DateTime startDate; 
                return (!DateTime.TryParse(txtStartDate.Text, out startDate)) ? (DateTime?)null : startDate;
            }
        }

        /// <summary>
        /// The retire date of the route. Null if there is no retire date
        /// </summary>
        public DateTime? ToDate
        {
            get
            {
                DateTime retireDate; 
                return (!DateTime.TryParse(txtRetireDate.Text, out retireDate)) ? (DateTime?)null : retireDate;
            }
        }

        /// <summary>
        /// The RecalibrateDownstream setting.
        /// </summary>
        public bool RecalibrateDownstream { get { return chkRecalibrate.Checked; } }

        /// <summary>
        /// The route id of the measure.
        /// </summary>
        public string RouteIdText
        {
            get
            {
                // With a lookup in use the box holds the display value, so the key is looked up
                // only when the single route field forbids arbitrary values; otherwise the typed
                // text is returned as is.
                if (_lookupSelection != null)
                {
                    List<NetworkFieldName> fieldNames = _network.GetRouteFieldNames();
                    if (fieldNames != null && fieldNames.Count == 1 && fieldNames[0] != null && !fieldNames[0].AllowAnyLookupValue)
                    {
                        return _lookupSelection.GetKeyValue(txtRouteID.Text);
                    }
                }
                return txtRouteID.Text;
            }
            // The setter writes raw text, so a lookup display value passed here is later converted
            // back to a key by the getter.
            set { txtRouteID.Text = value; }
        }

        /// <summary>
        /// class constructor
        /// </summary>
        /// <param name="application">AppROT</param>
        /// <param name="network">Network object</param>
        /// <param name="route">Route object</param>
        /// <param name="measure">Measure string</param>
        /// <param name="point">Calibration point geometry</param>
        /// <param name="isNew">True if we are adding a new calibration point</param>
        public EditCalibrationPointForm(IApplication application, Network network, NetworkRoute route, string measure, IPoint point, bool isNew)
        {
            InitializeComponent();
            GlobalizationHelper.SetRightToLeft(this);
            GlobalizationHelper.SetRightToLeft(errorProvider);

            // Set before anything else so that every close other than a successful OK reports
            // Cancel to the caller.
            DialogResult = DialogResult.Cancel;
            Text = isNew ? Resources.AddCalibrationPoint : Resources.EditCalibrationPoint;

            // Set members
            _application = application;
            // Assumed to be a HighwayDataManagementExtension; _ext.Lrs is read on the next line
            // without a null check.
            _ext = application.GetHighwaysToolsSharedExt() as HighwayDataManagementExtension;
            _lrs = _ext.Lrs;

            // Listen for form events
            InitEventListeners(true);

            // Init form
            Init(network, route, measure, point);
        }

        internal void Init(Network network, NetworkRoute route, String measure, IPoint point)
        {
            // Raised so the measure TextChanged handler and the route ID autocomplete refresh can
            // tell load-time updates from user typing.
            _formLoading = true;
            _network = network;
            _point = point;

            //Populate the form with the current selections
            txtNetwork.Text = _network.Name;

            // Must follow the _network assignment, since it reads the separator, route fields,
            // units and precision from it.
            InitFormControls(route, measure);

            // Set control constraints/status
            txtNetwork.ReadOnly = true;
            // These two lines override what InitFormControls set from the route field count, so
            // after Init the route ID is always read-only and the split-ID button is hidden.
            txtRouteID.ReadOnly = true;
            btnOpenRouteIdForm.Visible = false;

            _formLoading = false;
        }

        /// <summary>
        /// Initializes the controls on the form based on the lookup tables for the network.
        /// </summary>
        /// <param name="route"></param>
        /// <param name="measure"></param>
        private void InitFormControls(NetworkRoute route, String measure)
        {
            // Disconnect the event for now
            txtStartDate.TextChanged -= txtStartDate_TextChanged;
            txtRetireDate.TextChanged -= txtRetireDate_TextChanged;
            txtRouteID.TextChanged -= txtStartDate_TextChanged;
            txtMeasure.TextChanged -= txtRetireDate_TextChanged;
            
            // Populate the tooltips
            string fieldSeparator;
            // The separator line of the route ID tooltip falls back to a fixed text when the
            // network has no usable separator.
            if (string.IsNullOrWhiteSpace(_network.FieldSeparator))
            {
                fieldSeparator = Resources.NoSeparator;
            }
            else
            {
                fieldSeparator = string.Format(Resources.SeparatorValue, _network.FieldSeparator);
            }

            List<NetworkFieldName> fieldNames = _network.GetRouteFieldNames();

            // Joins the route field names with commas, e.g. fields ROUTE_TYPE and ROUTE_NUM give
            // "ROUTE_TYPE,ROUTE_NUM" above the separator line.
            string routeFields = string.Join(",", fieldNames.Select(fieldName => fieldName.Name).ToArray());


            toolTip.SetToolTip(this.txtRouteID, routeFields + Environment.NewLine + fieldSeparator);

            // if there is more than one route field then ther is a form allowing you to split the routeId into its component parts
            btnOpenRouteIdForm.Visible = (fieldNames.Count != 1);
            // A multi-part route ID is built through the separate dialog rather than typed, hence
            // read-only when the count is not one.
            txtRouteID.ReadOnly = (fieldNames.Count != 1);

            // if there is only one route field and a lookup table exists then populate the autocomplete
            if (fieldNames != null && fieldNames.Count == 1 && fieldNames[0] != null)
            {
                NetworkFieldName fieldName = fieldNames[0];
                if (!String.IsNullOrEmpty(fieldName.LookupKeyField))
                {
                    // Opened from the Lrs feature workspace; a null table leaves _lookupSelection
                    // null and the box stays plain text.
                    ITable lookupTable = fieldName.GetLookupTable(_ext.Lrs.FeatureWorkspace);
                    if (lookupTable != null)
                    {
                        LookupTableDataSource lookupDataSource = new LookupTableDataSource(lookupTable, fieldName.LookupKeyField, fieldName.LookupDisplayField);
                        
                        _lookupSelection = new LookupSelection(lookupDataSource);

                        // Suggest mode with a custom source that is cleared here;
                        // txtRouteID_TextChanged refills it through LookupSelection as the user
                        // types.
                        txtRouteID.AutoCompleteMode = AutoCompleteMode.Suggest;
                        txtRouteID.AutoCompleteSource = AutoCompleteSource.CustomSource;
                        txtRouteID.AutoCompleteCustomSource = null;
                    }
                }
            }

            // The label text serves as a format string whose {0} receives the unit name of the
            // network's measure units.
            lblMeasure.Text = string.Format(lblMeasure.Text, LrsUnits.GetUnitName(_network.UnitsOfMeasure));

            // A null route (e.g. adding a new point) leaves the date and route ID boxes as they
            // are; only the measure is always filled.
            if (route != null)
            {
                // Dates are shown in the culture's short date pattern ("d"); a missing date gives
                // an empty box, which validation treats as no date.
                txtStartDate.Text = (route.FromDate.HasValue) ? route.FromDate.Value.ToString("d") : string.Empty;
                txtRetireDate.Text = route.ToDate.HasValue ? route.ToDate.Value.ToString("d") : string.Empty;
                txtRouteID.Text = route.RouteId;
            }

            // Written while _formLoading is still true, so txtMeasure_TextChanged clears any
            // measure error left from earlier.
            txtMeasure.Text = measure;

            // Reconnect the event
            txtStartDate.TextChanged += txtStartDate_TextChanged;
            txtRetireDate.TextChanged += txtRetireDate_TextChanged;
            txtRouteID.TextChanged += txtStartDate_TextChanged; ;
            txtMeasure.TextChanged += txtRetireDate_TextChanged;
        }

        private void EditCalibrationPointForm_Load(object sender, EventArgs e)
        {
            // Set active activity form
            if (_ext != null)
            {
                // Tells the extension that an activity form is open; FormClosed reverses this with
                // false.
                _ext.ActivityFormShow(true);
            }

        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            // Any failed check has already shown its message, so the form simply stays open.
            if (!InputValidationOnOk())
            {
                return;
            }

            
            // lock the route before returning
            bool alreadyLocked;
            // The route is locked only after all inputs pass; if locking fails the dialog remains
            // open and DialogResult stays Cancel.
            if (!UserInputForActivityFormHelper.LockRoute(this, _lockedRoutes, _lrs, _network, RouteIdText, out alreadyLocked))
            {
                return;
            }

            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Validate all the inputs that the user entered.
        /// </summary>
        /// <returns></returns>
        private bool InputValidationOnOk()
        {
            // Checks run in form order and stop at the first failure, so only one message is shown
            // at a time.
            if (string.IsNullOrEmpty(txtNetwork.Text))
            {
                SetStatusMsg(txtNetwork, Resources.EmptyInput);
                return false;
            }

            DateTime? startDate = null;
            DateTime dateTime;
            // Drops the label's last character to get a short field name, e.g. "Start Date:"
            // becomes "Start Date".
            string shortName = lblStartDate.Text.Substring(0, lblStartDate.Text.Length - 1);
            if (!string.IsNullOrWhiteSpace(txtStartDate.Text))
            {
                if (!GlobalizationHelper.TryParse(txtStartDate.Text, out dateTime))
                {
                    SetStatusMsg(txtStartDate,
                        string.Format(Resources.ValueNotDateFormat, shortName, GlobalizationHelper.GetDateFormat()));
                    return false;
                }
                startDate = dateTime;
            }

            if (!string.IsNullOrWhiteSpace(txtRetireDate.Text))
            {
                if (!GlobalizationHelper.TryParse(txtRetireDate.Text, out dateTime))
                {
                    shortName = lblRetireDate.Text.Substring(0, lblRetireDate.Text.Length - 1);
                    SetStatusMsg(txtRetireDate,
                        string.Format(Resources.ValueInvalidDateFormat, shortName, GlobalizationHelper.GetDateFormat()));
                    return false;
                }
                DateTime? retireDate = dateTime;
                // A lifted comparison: with no start date it is false and any retire date is
                // accepted; equal dates fail, e.g. start 2020-01-05 and retire 2020-01-05 is
                // rejected.
                if (startDate >= retireDate)
                {
                    shortName = lblRetireDate.Text.Substring(0, lblRetireDate.Text.Length - 1);
                    SetStatusMsg(txtRetireDate, string.Format(Resources.ValueCannotBePriorToValue, shortName, lblStartDate.Text.Substring(0, lblStartDate.Text.Length - 1)));
                    return false;
                }
            }

            // RouteId is invalid
            if (string.IsNullOrEmpty(RouteIdText))
            {
                SetStatusMsg(txtRouteID, Resources.InvalidRouteId);
                return false;
            }

            if (!CheckIfTextboxInputsOk(txtMeasure))
            {
                return false;
            }
            double measure;
            // CheckIfTextboxInputsOk already proved this parses; parsing again just yields the
            // number.
            if (!double.TryParse(txtMeasure.Text, out measure))
            {
                return false;
            }

            // Check that the inputs don't break monatonicity
            if (RouteUtils.IsNonMonotonic(_ext, _lrs, _network, RouteIdText, startDate, _point, measure, chkRecalibrate.Checked))
            {
                // if not monotonic, prompt the user
                string sMonoInfo = Resources.CreateNonMonotonicRouteYesNo;
                if (MessageBox.Show(this, sMonoInfo, LrsUIResources.Question, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    return true;
                }
                else
                {
                    return false;

                }
            }
    
            return true;
        }


        /// <summary>
        /// Check if text input is valid 
        /// </summary>
        /// <param name="tb">TextBox control object</param>
        /// <returns>Return false if input is not valid</returns>
        private bool CheckIfTextboxInputsOk(TextBox tb)
        {
            // Check if input is empty
            if (string.IsNullOrEmpty(tb.Text))
            {
                SetStatusMsg(tb, string.Format(Resources.EmptyInput));
                return false;
            }

            // Check if number
            double num;
            // The order matters: empty text and non-numeric text get their own messages before the
            // finite-value checks run.
            if (!double.TryParse(tb.Text, out num))
            {
                SetStatusMsg(tb, string.Format(Resources.InputNotNumber));
                return false;
            }

            // Check if is NaN or infinity
            if (num.IsNaNOrInfinity())
            {
                SetStatusMsg(tb, string.Format(Resources.InputNotNumber));
                return false;
            }

            // Check if is DBNull
            if (num.IsNullOrDBNull())
            {
                SetStatusMsg(tb, string.Format(Resources.InputNullValue));
                return false;
            }

            // Passing all checks clears both the status bar and the error icon on this box.
            SetStatusMsg(tb, string.Empty);
            return true;
        }

        private void txtRouteID_TextChanged(object sender, EventArgs e)
        {
            // Skipped during Init so filling in an existing route does not pop up suggestions.
            if (!_formLoading && _lookupSelection != null)
            {
                _lookupSelection.RefreshAutoCompleteList(txtRouteID);
            }
        }

        private void dtpStartDate_ValueChanged(object sender, EventArgs e)
        {
            // Keeps only the date part; ToString uses the current culture's full date and time,
            // and the resulting TextChanged revalidates the text.
            DateTime startDate = new DateTime(dtpStartDate.Value.Year, dtpStartDate.Value.Month, dtpStartDate.Value.Day);
            txtStartDate.Text = startDate.ToString();
        }

        private void dtpRetireDate_ValueChanged(object sender, EventArgs e)
        {
            DateTime retireDate = new DateTime(dtpRetireDate.Value.Year, dtpRetireDate.Value.Month, dtpRetireDate.Value.Day);
            txtRetireDate.Text = retireDate.ToString();
        }

        private void txtStartDate_TextChanged(object sender, EventArgs e)
        {
            DateTime dateTime;
            // Blank text is allowed and clears the message, since a missing date is legal; only
            // non-blank unparsable text is flagged.
            if (!string.IsNullOrWhiteSpace(txtStartDate.Text) && (!GlobalizationHelper.TryParse(txtStartDate.Text, out dateTime)))
            {
                SetStatusMsg((TextBox)sender,
                string.Format(LrsUIResources.InvalidDateFormat, GlobalizationHelper.GetDateFormat()));
                return;
            }

            // sender is cast to TextBox, so this handler must only be attached to text boxes.
            SetStatusMsg((TextBox)sender, string.Empty);
        }

        private void txtRetireDate_TextChanged(object sender, EventArgs e)
        {
            DateTime dateTime;
            if (!string.IsNullOrWhiteSpace(txtRetireDate.Text) && (!GlobalizationHelper.TryParse(txtRetireDate.Text, out dateTime)))
            {
                SetStatusMsg((TextBox)sender,
                string.Format(LrsUIResources.InvalidDateFormat, GlobalizationHelper.GetDateFormat()));
                return;
            }

            SetStatusMsg((TextBox)sender, string.Empty);
        }

        private void txtMeasure_TextChanged(object sender, EventArgs e)
        {
            // Only while _formLoading is true does a change clear the measure error; passing null
            // is fine because txtMeasure_Validating ignores its event args.
            if (_formLoading)
            {
                txtMeasure_Validating(sender, null);
            }
        }

        private void EditCalibrationPointForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Set active activity form
            _ext.ActivityFormShow(false);

            // Cancel and OnStopEditing also detach before closing, so this can run a second time,
            // which is harmless.
            InitEventListeners(false);

            // Return focus to ArcMap
            SafeNativeMethods.SetFocus(new IntPtr(_application.hWnd));
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            InitEventListeners(false);

            Close();
        }
        #region Button events

        private void buttonOpenRteIdForm_Click(object sender, EventArgs e)
        {
            SetStatusMsg(txtRouteID, string.Empty);
            // The button only applies to networks whose route ID is built from several fields.
            if (_network.RouteFieldNamesCount > 1)
            {
                // Create new form
                MultipleRouteIdFieldsInputForm routeIdForm = new MultipleRouteIdFieldsInputForm(_ext, _network, _routeIdValues, txtRouteID.Text);
                // The sub-dialog is owned by the process's main window rather than by this form.
                IWin32Window owner = new Win32WindowWrapper(System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle);
                if (routeIdForm.ShowDialog(owner) == DialogResult.OK)
                {
                    _routeIdValues = routeIdForm.RouteIdValues;
                    // The network joins the entered parts into one route ID string, which then
                    // appears in the read-only box.
                    txtRouteID.Text = _network.GetRouteId(_routeIdValues);
                }
            }
        }

        private void txtStartDate_DoubleClick(object sender, EventArgs e)
        {
            DateTime pTime = DateTime.Now;
            // Double-clicking fills in today's date with the time part dropped.
            pTime = new DateTime(pTime.Year, pTime.Month, pTime.Day);
            txtStartDate.Text = pTime.ToString();
        }

        private void txtRetireDate_DoubleClick(object sender, EventArgs e)
        {
            DateTime pTime = DateTime.Now;
            pTime = new DateTime(pTime.Year, pTime.Month, pTime.Day);
            txtRetireDate.Text = pTime.ToString();
        }

        #endregion

        private void txtMeasure_Validating(object sender, CancelEventArgs e)
        {
            // Clears any error on the measure box; the real measure checks run on Leave and on OK.
            SetStatusMsg((TextBox)sender, string.Empty);
        }

        private void txtMeasure_Leave(object sender, EventArgs e)
        {
            // A null control clears only the status bar text, not any error icon.
            SetStatusMsg(null, string.Empty);

            double measure;
            // Non-numeric and non-finite text both fall through to the same "not set or not a
            // number" message.
            if (double.TryParse(txtMeasure.Text, out measure) && !measure.IsNaNOrInfinity())
            {
                // If rounding to the network's display precision changes the value, the box is
                // rewritten with the rounded number.
                double fixedMeasure = measure.Round(_network.MeasuresDisplayPrecision);
                if (measure != fixedMeasure)
                {
                    // The format prints up to 15 decimals and drops trailing zeros, e.g. 12.5000
                    // becomes "12.5".
                    txtMeasure.Text = fixedMeasure.ToString("0.###############");
                    SetStatusMsg(sender as TextBox, null);
                }
            }
            else
            {
                SetStatusMsg(sender as TextBox, Resources.FromMeasureNotSetOrNotNumber);
            }
        }

        /// <summary>
        /// Attaches (true) or detaches (false) the handler of the editor's stop editing. Detaching
        /// twice does no harm.
        /// </summary>
        private void InitEventListeners(bool attach)
        {
            // Without an editor there is nothing to attach, so the form then works without the
            // stop-editing close.
            var editEvents = ESRI.Solutions.AdvancedLRS.UI.ExtensionMethods.ApplicationExtensionMethods.GetEditor(_application) as ESRI.ArcGIS.Editor.IEditEvents_Event;
            if (editEvents == null)
                return;

            if (attach)
                editEvents.OnStopEditing += OnStopEditing;
            else
                editEvents.OnStopEditing -= OnStopEditing;
        }

        /// <summary>
        /// Closes the form
        /// </summary>
        /// <param name="save"></param>
        private void OnStopEditing(bool save)
        {
            // Detaches first so the editor no longer refers to this form once it closes.
            InitEventListeners(false);

            Close();
        }
        #region Utilities

        private void SetStatusMsg(Control control, string msg)
        {
            // Each message replaces the previous one; an empty string clears the status bar.
            toolStripStatusLabel2.Text = msg;
            if (control != null)
            {
                // An empty or null message removes the error icon from the control.
                errorProvider.SetError(control, msg);
            }
        }

        #endregion

       
    }
}
