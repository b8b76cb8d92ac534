/*
 * Implements a dialog for creating a new route from the currently selected centerlines. The form
 * reads its starting values from the extension's selected redline and centerlines, fills in start
 * and retire dates, the route ID and From/To measures, and works out missing measures from the
 * centerline length. On OK it runs a chain of validations, locks the route, writes the edited
 * values into a redline stored back on the extension, and hands the caller an ActivityDataObject
 * with possibly swapped endpoints. The _formLoading flag marks programmatic updates so that change
 * handlers only clear or re-run validation instead of treating them as user edits. Extension
 * events are attached in the constructor and detached on cancel, stop editing or close.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.UI;
using ESRI.Solutions.AdvancedLRS.UI.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.UI.Utils;
using ESRI.Solutions.LocationReferencing.Core;
using ESRI.Solutions.RoadsAndHighways.Core;
using ESRI.Solutions.RoadsAndHighways.Core.Classes;
using ESRI.Solutions.RoadsAndHighways.Core.Helpers;
using ESRI.Solutions.RoadsAndHighways.UI.ExtensionMethods;
using ESRI.Solutions.RoadsAndHighways.UI.Extension;
using ESRI.Solutions.RoadsAndHighways.UI.HelperClasses;
using ESRI.Solutions.RoadsAndHighways.UI.Properties;
using ESRI.Solutions.RoadsAndHighways.UI.Utils;
using Redline = ESRI.Solutions.RoadsAndHighways.Core.Classes.Redline;
using SafeNativeMethods = ESRI.Solutions.RoadsAndHighways.UI.HelperClasses.SafeNativeMethods;

namespace ESRI.Solutions.RoadsAndHighways.UI.Forms
{
    public partial class CreateRouteForm : Form, IRouteEditForm
    {
        private readonly IApplication _application;

        /// <summary>
        /// Routes locked through UserInputForActivityFormHelper.LockRoute on OK; the helper
        /// receives this set so it can record what this form has locked.
        /// </summary>
        private readonly HashSet<string> _lockedRoutes = new HashSet<string>();
        private readonly HighwayDataManagementExtension _ext;
        private readonly Lrs _lrs;
        private readonly IFeatureClass _mres;
        private readonly Network _network;
        /// <summary>
        /// Records where the current From measure came from (sketch, user input, calculation or
        /// zero); it decides whether a centerline selection change may overwrite the value and what
        /// the hover text says.
        /// </summary>
        private MeasureSource _fromMSource;
        private MeasureSource _toMSource;
        /// <summary>
        /// Output of the last length calculation, shown in brackets in the hover text when a
        /// measure was calculated or set to zero.
        /// </summary>
        private ShapeLengthType _shapeLengthType;
        /// <summary>
        /// True while the form fills its own controls; text change handlers check it to tell
        /// loading from typing.
        /// </summary>
        private bool _formLoading;

        /// <summary>
        /// Shared helper for the attribute grid and the route ID, overlap and name checks; it is
        /// built once from the extension's LRS, network and network feature class.
        /// </summary>
        private readonly CreateRouteImpl _cri;
        /// <summary>
        /// Route ID split into one value per route ID field; set from the parsed text, from the
        /// multi-field input dialog, or re-parsed during validation.
        /// </summary>
        private List<string> _routeIdValues;
        /// <summary>
        /// Non-null only when the network has exactly one route ID field with a lookup table; then
        /// the text box shows display values that RouteIdText maps back to keys.
        /// </summary>
        private LookupSelection _lookupSelection;

        /// <summary>
        /// The controls are built and the extension's objects read before the listeners are
        /// attached and the redline values are loaded, because those steps fire handlers that use
        /// _ext, _network and _cri.
        /// </summary>
        public CreateRouteForm(IApplication application)
        {
            InitializeComponent();
            GlobalizationHelper.SetRightToLeft((Control)this);
            GlobalizationHelper.SetRightToLeft(errorProvider);
            // Stays true until the end of the constructor so the measure and route ID TextChanged
            // handlers only run validation on the values written during setup.
            _formLoading = true;
            // Any close other than a successful OK, including the window close box, leaves the
            // result as Cancel.
            DialogResult = DialogResult.Cancel;
            // Editing starts as soon as a grid cell is entered, and sorting is turned off on every
            // column so the row order stays fixed.
            dgvRouteFields.EditMode = DataGridViewEditMode.EditOnEnter;
            foreach (DataGridViewColumn dc in dgvRouteFields.Columns)
                dc.SortMode = DataGridViewColumnSortMode.NotSortable;

            _application = application;
            _ext = application.GetHighwaysToolsSharedExt() as HighwayDataManagementExtension;
            _mres = _ext.PersistedNetworkFeatureClass;
            _lrs = _ext.Lrs;
            _network = _ext.Network;

            _cri = new CreateRouteImpl(_lrs, _network, _mres);

            InitEventListeners(true);
            InitFormControls();
            InitReadRedlineFromExt();

            string errMsg;
            // Only the message is used here: it is shown in the status bar, while the error icon
            // on the route ID box is cleared so the form does not open with a red marker.
            RouteUtils.ValidateInputRouteIdCreateRoute(_ext, RouteIdText, out errMsg);
            toolStripStatusLabel2.Text = errMsg;
            errorProvider.SetError(txtRouteID, string.Empty);

            _formLoading = false;
        }

        /// <summary>
        /// Returns the route ID as it is to be stored. With one route ID field that only accepts
        /// lookup values, the typed display text is turned into its key through the lookup; in
        /// every other case the raw text is returned.
        /// </summary>
        private string RouteIdText
        {
            get
            {
                if (_lookupSelection != null)
                {
                    var fieldNames = _network.GetRouteFieldNames();
                    if (fieldNames != null && fieldNames.Count == 1 && fieldNames[0] != null && !fieldNames[0].AllowAnyLookupValue)
                        return _lookupSelection.GetKeyValue(txtRouteID.Text);
                }

                return txtRouteID.Text;
            }
        }

        /// <summary>
        /// Sets up the route ID tooltip, the attribute grid, the unit names in the measure labels
        /// and, where one field uses a lookup table, autocomplete for the route ID box.
        /// </summary>
        private void InitFormControls()
        {
            // Tooltip text is the comma-separated route ID field names followed by either the
            // separator or a note that there is none, e.g. fields A and B with separator "-" give
            // "A,B" plus the separator line.
            string separatorToolTip = string.IsNullOrWhiteSpace(_network.FieldSeparator) ? Resources.NoSeparator : string.Format(Resources.SeparatorValue, _network.FieldSeparator);
            var routefieldnames = _network.GetRouteFieldNames();
            string toolTipText = string.Join(",", routefieldnames.Select(fieldName => fieldName.Name).ToArray());
            toolTip.SetToolTip(txtRouteID, toolTipText + Environment.NewLine + separatorToolTip);
            // The button opens the per-field route ID dialog, which only helps when the ID is
            // built from several fields.
            if (routefieldnames.Count == 1)
                btnOpenRouteIdForm.Visible = false; //no need to open the route id form if there is only 1 route id field name

            //setup route attribute data grid view
            _cri.SetupRouteAttributesDataGridView(dgvRouteFields, true);

            //modify labels containing unit
            lblFromMeasure.Text = string.Format(lblFromMeasure.Text, LrsUnits.GetUnitName(_network.UnitsOfMeasure));
            // Both measure labels hold a format placeholder that is filled with the name of the
            // network's measure unit.
            lblToMeasure.Text = string.Format(lblToMeasure.Text, LrsUnits.GetUnitName(_network.UnitsOfMeasure));

            // A lookup is wired up only for a single route ID field that names a lookup key field
            // and whose lookup table can be opened; otherwise _lookupSelection stays null.
            if (routefieldnames != null && routefieldnames.Count == 1 && routefieldnames[0] != null)
            {
                NetworkFieldName fieldName = routefieldnames[0];
                if (!string.IsNullOrEmpty(fieldName.LookupKeyField))
                {
                    ITable lookupTable = fieldName.GetLookupTable(_ext.Lrs.FeatureWorkspace);
                    if (lookupTable != null)
                    {
                        LookupTableDataSource dataSource = new LookupTableDataSource(lookupTable, fieldName.LookupKeyField, fieldName.LookupDisplayField);
                        _lookupSelection = new LookupSelection(dataSource);
                        // Suggestions come from a custom source that starts empty;
                        // LookupSelection.RefreshAutoCompleteList fills it as the user types.
                        txtRouteID.AutoCompleteMode = AutoCompleteMode.Suggest;
                        txtRouteID.AutoCompleteSource = AutoCompleteSource.CustomSource;
                        txtRouteID.AutoCompleteCustomSource = null;
                    }
                }
            }
        }

        /// <summary>
        /// Fills the form from the extension's selected redline. Without one, an empty redline is
        /// created on the extension and only measures from the centerlines are filled. Otherwise
        /// dates, route ID and rounded measures are copied, measures are completed from the
        /// centerline length, and the route ID cells and optional attribute cells of the grid are
        /// updated from the redline.
        /// </summary>
        private void InitReadRedlineFromExt()
        {
            // Clearing first makes SetMsBasedOnSelectedCenterlines see empty measure boxes only
            // where the redline has no value, so existing measures are not recalculated.
            InitTextBoxesToEmpty(); // to avoid fields to reset with calculation again when re-initilizing

            Redline selectedRedline = _ext.RedlineSelected;
            if (selectedRedline == null && _network != null)
            {
                // Later code and the OK handler use _ext.RedlineSelected, so an empty redline is
                // stored in its place before returning.
                _ext.RedlineSelected = new Redline(null, _lrs, _network.FieldSeparator);
                InitTextBoxesToEmpty();
                SetMsBasedOnSelectedCenterlines();
                return;
            }

            if (selectedRedline.EffectiveDate.HasValue || selectedRedline != null)
            {
                // These assignments fire the date TextChanged handlers, which reparse the text and
                // write the dates back to the selected redline.
                txtStartDate.Text = selectedRedline.EffectiveDate.ToString();
                txtRetireDate.Text = selectedRedline.RetireDate.ToString();

                //when the route Id has variable length and more then 1 Route ID Field Name we should not read the Name the user will have to assign it or
                //let it be auto generated.
                bool isVarLength = _network.RouteFieldNames.Any(nfn => !nfn.IsPaddingEnabled && !nfn.IsFixedLength);
                // A stored route ID is dropped when several route ID fields exist and at least one
                // has variable length with no padding, because the combined string cannot be split
                // back reliably; the user is told and must enter or generate it again.
                if ((!string.IsNullOrEmpty(selectedRedline.RouteId)) & isVarLength && _network.RouteFieldNames.Count > 1)
                {
                    string message = Resources.VariableLengthRouteID;
                    MessageBox.Show(this, message, "Roads and Highways",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Information);
                    txtRouteID.Text = string.Empty;
                }
                else
                    txtRouteID.Text = selectedRedline.RouteId;

                // NaN or infinite measures leave the box empty so the centerline length can supply
                // them; a real value is rounded to the network's display precision, e.g. 12.34567
                // at precision 3 gives 12.346, and marked as coming from the sketch.
                if (selectedRedline.FromMeasure.IsNaNOrInfinity())
                    txtFromMeasure.Text = null;
                else
                {
                    txtFromMeasure.Text = Math.Round(selectedRedline.FromMeasure, _network.MeasuresDisplayPrecision, MidpointRounding.AwayFromZero).ToString();
                    _fromMSource = MeasureSource.FromEditSketchCenterline;
                }
                if (selectedRedline.ToMeasure.IsNaNOrInfinity())
                    txtToMeasure.Text = null;
                else
                {
                    txtToMeasure.Text = Math.Round(selectedRedline.ToMeasure, _network.MeasuresDisplayPrecision, MidpointRounding.AwayFromZero).ToString();
                    _toMSource = MeasureSource.ToEditSketchCenterline;
                }
            }

            // Fills only the measure boxes that are still empty, using the total length of the
            // selected centerlines.
            SetMsBasedOnSelectedCenterlines();

            var routeIdFields = _ext.GetRouteIdFields();
            if (routeIdFields != null)
            {
                // Splits the effective route ID into per-field values and pushes them into the
                // grid, then resets grid cells whose editability depends on the subtype those
                // values choose.
                _routeIdValues = _network.ParseRouteId(RouteIdText, routeIdFields);
                Dictionary<string, string> routeIdFieldNamesAndValues = LrsRouteUtils.GetRouteIdFieldNamesAndValues(routeIdFields, _routeIdValues);
                _cri.UpdateRouteIdCells(dgvRouteFields, routeIdFieldNamesAndValues);
                _cri.ResetSubtypeDependentCells(dgvRouteFields, routeIdFieldNamesAndValues); //update any subtype dependent cells so fields can be editable or reset
            }

            _cri.UpdateOptionalCells(dgvRouteFields, selectedRedline.RedlineFeature);
        }

        /// <summary>
        /// Empties the date, route ID and measure boxes with the date handlers detached, because
        /// those handlers would clear the selected redline's dates and post a date format error for
        /// the empty text.
        /// </summary>
        private void InitTextBoxesToEmpty()
        {
            txtStartDate.TextChanged -= txtStartDate_TextChanged;
            txtRetireDate.TextChanged -= txtRetireDate_TextChanged;

            txtStartDate.Text = string.Empty;
            txtRetireDate.Text = string.Empty;
            txtRouteID.Text = string.Empty;
            txtFromMeasure.Text = string.Empty;
            txtToMeasure.Text = string.Empty;

            txtStartDate.TextChanged += txtStartDate_TextChanged;
            txtRetireDate.TextChanged += txtRetireDate_TextChanged;
        }

        /// <summary>
        /// Tells the extension the activity form is shown; with exactly one route ID field the ID
        /// can be typed directly, while with several it stays read-only and is set through the
        /// route ID dialog.
        /// </summary>
        private void CreateRouteForm_Load(object sender, EventArgs e)
        {
            if (_ext != null)
                _ext.ActivityFormShow(true);

            var _fieldNamesCount = _network.RouteFieldNamesCount;
            if (_fieldNamesCount == 1)
                txtRouteID.ReadOnly = false;
        }

        /// <summary>
        /// Runs only when every check passes and the route lock succeeds. It copies dates,
        /// measures, route ID and grid attributes into the selected or a new redline, stores it as
        /// RedlineSelected2, then builds EditActivityData from the measure points, swapping them if
        /// the extension says so, and closes with OK.
        /// </summary>
        private void buttonOK_Click(object sender, EventArgs e)
        {
            if (!InputValidationOnOk())
                return;

            bool alreadyLocked;
            // A failed lock leaves the form open with nothing written to the extension.
            if (!UserInputForActivityFormHelper.LockRoute(this, _lockedRoutes, _lrs, _network, RouteIdText, out alreadyLocked))
                return;

            Redline redline = _ext.RedlineSelected ?? new Redline(null, _lrs, _network.FieldSeparator);
            redline.FromMeasure = txtFromMeasure.Text.ToDouble();
            redline.ToMeasure = txtToMeasure.Text.ToDouble();
            redline.EffectiveDate = txtStartDate.Text.ToNullableDateTime();
            redline.RetireDate = txtRetireDate.Text.ToNullableDateTime();

            // set route id 
            redline.RouteId = RouteIdText;
            // Values from the multi-field dialog are kept; with a single field, or none parsed
            // yet, the ID text is parsed again so the list matches the final text.
            if (_routeIdValues == null || _network.RouteFieldNamesCount == 1)
            {
                ICollection<IField> routeIdFields = _ext.GetRouteIdFields();
                _routeIdValues = _network.ParseRouteId(RouteIdText, routeIdFields);
            }
            redline.SetRouteIdAsList(_routeIdValues);

            redline.OptionalRouteAttributes = new Dictionary<string, object>();
            // Column 1 holds the value and its cell Tag the target field; rows whose tag is not an
            // IField are skipped, and for a repeated field name only the first row's value is
            // kept.
            for (int i = 0; i < dgvRouteFields.RowCount; i++)
            {
                DataGridViewCell valueCell = dgvRouteFields[1, i];
                var value = _cri.GetCellValue(valueCell);
                var field = valueCell.Tag as IField;
                if (field != null && !redline.OptionalRouteAttributes.ContainsKey(field.Name))
                    redline.OptionalRouteAttributes.Add(field.Name, value);
            }
            // The finished redline goes to RedlineSelected2; RedlineSelected is left unchanged.
            _ext.RedlineSelected2 = redline;

            // to determine if to flip the endpoints
            var activityDataObject = new ActivityDataObject(); // use ActivityDataObject here for convinience reason. Not an actual ADO
            // Points are looked up on the route at the From and To measures for the extension's
            // temporal date; the boolean differs between the two lookups.
            activityDataObject.OrigFromPnt = CpQueryHelper.GetPointAtM(_lrs, _mres, _network, redline.RouteId, redline.FromMeasure, false, _ext.TemporalDate);
            activityDataObject.OrigToPnt = CpQueryHelper.GetPointAtM(_lrs, _mres, _network, redline.RouteId, redline.ToMeasure, true, _ext.TemporalDate);
            // When CpQueryHelper.FlipGapEndpoints returns true the From and To points are swapped
            // before being handed on.
            if (CpQueryHelper.FlipGapEndpoints(_ext, activityDataObject.OrigFromPnt, activityDataObject.OrigToPnt))
            {
                IPoint tempPoint = activityDataObject.OrigToPnt;
                activityDataObject.OrigToPnt = activityDataObject.OrigFromPnt;
                activityDataObject.OrigFromPnt = tempPoint;
            }
            // not implementing redlines that intersect route for now as it gets overly complicated
            activityDataObject.FirstSgIntersectsRoute = false;
            activityDataObject.LastSgIntersectsRoute = false;
            activityDataObject.FirstSgIntersectsRoutePnt = null;
            activityDataObject.LastSgIntersectsRoutePnt = null;

            // Callers read EditActivityData after the dialog returns OK; it stays unset on every
            // other path.
            EditActivityData = activityDataObject; // on ok

            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Checks the inputs in a fixed order and stops at the first failure, showing its message
        /// in the status bar and on the related control. Order: network, start date (required),
        /// retire date (optional, must be later), route ID, measures (From below To), time overlap,
        /// route name, centerline selection and self intersection, grid cells, then optional
        /// prompts about gaps and measure range.
        /// </summary>
        private bool InputValidationOnOk()
        {
            //check if selections have been made
            if (_mres == null || _ext.Network == null)
            {
                toolStripStatusLabel2.Text = Resources.NoNetworkSelected;
                return false;
            }

            DateTime? startd = null;
            DateTime? endd = null;
            var statusMsg = string.Empty;

            DateTime temp;
            // The field name used in messages is the label text without its last character, e.g. a
            // label "Start Date:" gives "Start Date".
            string dispName = lblStartDate.Text.Substring(0, lblStartDate.Text.Length - 1);
            if (!string.IsNullOrEmpty(txtStartDate.Text))
            {
                if (!GlobalizationHelper.TryParse(txtStartDate.Text, out temp))
                {
                    SetStatusMsg(txtStartDate, string.Format(Resources.ValueInvalidDateFormat, dispName, GlobalizationHelper.GetDateFormat()));
                    return false;
                }

                startd = temp;
            }
            else
            {
                SetStatusMsg(txtStartDate, string.Format(Resources.ValueNotSet, dispName));
                return false;
            }

            if (!string.IsNullOrWhiteSpace(txtRetireDate.Text))
            {
                if (!GlobalizationHelper.TryParse(txtRetireDate.Text, out temp))
                {
                    dispName = lblRetireDate.Text.Substring(0, lblRetireDate.Text.Length - 1);
                    SetStatusMsg(txtRetireDate, string.Format(Resources.ValueInvalidDateFormat, dispName, GlobalizationHelper.GetDateFormat()));
                    return false;
                }

                endd = temp;
                // Equal dates fail too, so a route must be retired strictly after it starts.
                if (startd >= endd)
                {
                    dispName = lblRetireDate.Text.Substring(0, lblRetireDate.Text.Length - 1);
                    SetStatusMsg(txtRetireDate, string.Format(Resources.ValueCannotBePriorToValue, dispName,
                        lblStartDate.Text.Substring(0, lblStartDate.Text.Length - 1)));
                    return false;
                }
            }

            // Validation depends on the temporal date, so it is set to the start date for the call
            // and restored right after, whatever the outcome.
            DateTime? temporalDate = _ext.TemporalDate;
            _ext.TemporalDate = startd; // need at least the StartDate in order to know which future routes can be edited or not
            string msg;
            var validated = RouteUtils.ValidateInputRouteIdCreateRoute(_ext, RouteIdText, out msg);
            _ext.TemporalDate = temporalDate;

            if (!validated)
            {
                SetStatusMsg(txtRouteID, msg); //  check if the route id exists and is valid and gets the fields in order (m-id=route id name, 1, 2)
                return false;
            }
            if (_routeIdValues.IsEmpty() || _network.RouteFieldNamesCount == 1)
            {
                //parse route id anyways to get _routeIdValues because the input may have been autocompleted by the validation with a leading zero, e.g. 0
                //even though the user entered 1
                _routeIdValues = _network.ParseRouteId(RouteIdText);
            }
            // Checks the per-field values produced above, not just the joined text.
            if (!_cri.ValidateRouteIdString(_ext, _routeIdValues))
            {
                SetStatusMsg(txtRouteID, Resources.InvalidRouteId);     // check if chars in route id string are not too often the separator
                return false;
            }
            // Each measure box must be non-empty and numeric; the second parse only gets the
            // values for the comparison.
            if (!CheckIfTextboxInputsOk(txtFromMeasure) || !CheckIfTextboxInputsOk(txtToMeasure))
                return false;

            double tempD;
            double tempE;
            if (!double.TryParse(txtFromMeasure.Text, out tempD) || !double.TryParse(txtToMeasure.Text, out tempE))
                return false;
            // From must be strictly below To, e.g. 5 and 5 fail.
            if (tempD >= tempE)
            {
                SetStatusMsg(txtFromMeasure, Resources.FromMeasureMustBeLessThanToMeasure);
                return false;
            }
            // contains full check - better for input phase with user prompts when route exists than _parentForm.ExtHwy.RouteIdExists which compares just the route Id strings
            if (_cri.RouteOverlapsInTime(_ext, _routeIdValues, RouteIdText, startd, endd))
            {
                SetStatusMsg(txtRouteID, Resources.SameRouteIDSpansTimeframe);
                return false;
            }
            if (!_cri.ValidateRouteName(dgvRouteFields, RouteIdText, out msg))
            {
                SetStatusMsg(dgvRouteFields, msg);
                MsgHelper.ShowInfoMesssage(msg, global::ESRI.Solutions.RoadsAndHighways.Core.Properties.Resources.Apply);
                return false;
            }

            // A route needs at least one selected centerline, and the selected centerlines must
            // not intersect each other.
            if (_ext.SelectedCenterlines == null || !_ext.SelectedCenterlines.Any())
            {
                SetStatusMsg(null, Resources.NoCenterlinesSelected);
                MsgHelper.ShowInfoMesssage(Resources.NoCenterlinesSelected, global::ESRI.Solutions.RoadsAndHighways.Core.Properties.Resources.Apply);
                return false;
            }
            if (_cri.CenterlinesSelfIntersect(_ext.SelectedCenterlines))
            {
                SetStatusMsg(null, Resources.SelectedCenterlinesCannotIntersect);
                MsgHelper.ShowInfoMesssage(Resources.SelectedCenterlinesCannotIntersect, global::ESRI.Solutions.RoadsAndHighways.Core.Properties.Resources.Apply);
                return false;
            }

            //Validate the passed in value for all NetworkFieldNames that are mapped to an attribute or mapped to null
            for (int i = 0; i < dgvRouteFields.RowCount; i++)
            {
                if (!_cri.ValidateCellValue(dgvRouteFields, 1, i, out msg))
                {
                    SetStatusMsg(dgvRouteFields, msg);
                    MsgHelper.ShowInfoMesssage(msg, global::ESRI.Solutions.RoadsAndHighways.Core.Properties.Resources.Apply);
                    return false;
                }
            }

            double length, max;
            // The prompts below only appear when the selected centerlines' length can be computed;
            // otherwise validation passes without them.
            if (GeometryHelper.GetSgTotalLengthInNetworkUnits3(_ext, out length, out max, out _shapeLengthType)) //get selcenterlines length and its source to inform user
            {
                RouteGeometryCheckerClass rgc = new RouteGeometryCheckerClass();
                var schCenterlinesAsPolylines = GeometryHelper.GetSelectedCenterlinesAsPolylines(_ext);
                bool selCenterlinesHaveGaps = rgc.HasGaps(schCenterlinesAsPolylines.ToArray());
                // The gap prompt shows only when gap warnings are on and the polylines have gaps;
                // answering No cancels OK.
                if (_ext.WarnAboutGaps & selCenterlinesHaveGaps)
                {
                    msg = string.Format(Resources.GapsPrompt);
                    var result = MessageBox.Show(this, msg, _ext.ActivityValue, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    if (result == DialogResult.No)
                    {
                        return false;
                    }
                }
                // When max is at least the measure span, e.g. max 12 with From 0 and To 10, the
                // user is asked to confirm a non-monotonic route; Yes passes validation at once
                // and No fails it.
                if (max >= tempE - tempD)  // measure range is not larger than the length of selcenterlines
                {
                    msg = string.Format(Resources.FromToMeasuresSmallerRange, max.ToString(_network.GetMeasureFormat()))
                        + Environment.NewLine + Resources.CreateNonMonotonicRouteYesNo;

                    DialogResult result = MessageBox.Show(this, msg, ESRI.Solutions.AdvancedLRS.UI.Properties.Resources.Question, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    if (result == DialogResult.Yes)
                        return true;
                    return false; 
                }
            }

            return true;
        }

        /// <summary>
        /// Accepts a box only if it holds text that parses as a finite double; on success its error
        /// marker and the status text are cleared.
        /// </summary>
        private bool CheckIfTextboxInputsOk(TextBox tb)
        {
            if (string.IsNullOrEmpty(tb.Text))
            {
                SetStatusMsg(tb, string.Format(Resources.EmptyInput));
                return false;
            }

            double num;
            if (!double.TryParse(tb.Text, out num))
            {
                SetStatusMsg(tb, string.Format(Resources.InputNotNumber));
                return false;
            }

            // double.TryParse accepts strings such as "NaN" or "Infinity", so those are rejected
            // here.
            if (num.IsNaNOrInfinity())
            {
                SetStatusMsg(tb, string.Format(Resources.InputNotNumber));
                return false;
            }

            if (num.IsNullOrDBNull()) // the reason is that the Textbox will see DBNull as "" which is empty
            {
                SetStatusMsg(tb, string.Format(Resources.InputNullValue));
                return false;
            }

            SetStatusMsg(tb, string.Empty);
            return true;
        }

        /// <summary>
        /// During loading the ID is validated right away, which may also fill measures; after
        /// loading, typing only refreshes the lookup suggestions.
        /// </summary>
        private void txtRouteID_TextChanged(object sender, EventArgs e)
        {
            if (_formLoading)
            {
                txtRouteID_Validating(sender, null); // set filter on map on load
                return;
            }

            if (_lookupSelection != null)
                _lookupSelection.RefreshAutoCompleteList(txtRouteID);
        }

        private void dtpStartDate_ValueChanged(object sender, EventArgs e)
        {
            // Only the picked date goes into the text box, with the time set to midnight; the text
            // box is what validation and OK read.
            var dt = new DateTime(dtpStartDate.Value.Year, dtpStartDate.Value.Month, dtpStartDate.Value.Day); //ignore the time, just use the date
            txtStartDate.Text = dt.ToString();
        }

        private void dtpRetireDate_ValueChanged(object sender, EventArgs e)
        {
            var dt = new DateTime(dtpRetireDate.Value.Year, dtpRetireDate.Value.Month, dtpRetireDate.Value.Day); //ignore the time, just use the date
            txtRetireDate.Text = dt.ToString();
        }

        /// <summary>
        /// Clears the redline's effective date first, so a text that does not parse leaves it null;
        /// a valid date is written back and the network feature class on the extension is rebuilt.
        /// </summary>
        private void txtStartDate_TextChanged(object sender, EventArgs e)
        {
            if (_ext.RedlineSelected != null)
                _ext.RedlineSelected.EffectiveDate = null;

            DateTime tempDate;
            if (!GlobalizationHelper.TryParse(txtStartDate.Text, out tempDate))
            {
                SetStatusMsg((TextBox)sender, string.Format(AdvancedLRS.UI.Properties.Resources.InvalidDateFormat, GlobalizationHelper.GetDateFormat()));
                return;
            }

            if (_ext.RedlineSelected != null)
                _ext.RedlineSelected.EffectiveDate = txtStartDate.Text.ToNullableDateTime();

            if (_network.Name != null)
                _ext.PersistedNetworkFeatureClass = DynamicFeatureClass.GetNetworkFeatureClass(_lrs, _network, null);

            SetStatusMsg((TextBox)sender, string.Empty);
        }

        /// <summary>
        /// Like the start date, but empty text is allowed and leaves the retire date null with no
        /// error.
        /// </summary>
        private void txtRetireDate_TextChanged(object sender, EventArgs e)
        {
            if (_ext.RedlineSelected != null)
                _ext.RedlineSelected.RetireDate = null;

            if (!string.IsNullOrWhiteSpace(txtRetireDate.Text))
            {
                DateTime tempDate;
                if (!GlobalizationHelper.TryParse(txtRetireDate.Text, out tempDate))
                {
                    SetStatusMsg((TextBox)sender, string.Format(AdvancedLRS.UI.Properties.Resources.InvalidDateFormat, GlobalizationHelper.GetDateFormat()));
                    return;
                }

                if (_ext.RedlineSelected != null)
                    _ext.RedlineSelected.RetireDate = txtRetireDate.Text.ToNullableDateTime();
            }

            SetStatusMsg((TextBox)sender, string.Empty);
        }

        /// <summary>
        /// Only during loading do programmatic measure changes clear the box's error marker; typed
        /// changes are not checked here.
        /// </summary>
        private void txtFromMeasure_TextChanged(object sender, EventArgs e)
        {
            if (_formLoading)
                txtFromMeasure_Validating(sender, null);
        }

        private void txtToMeasure_TextChanged(object sender, EventArgs e)
        {
            if (_formLoading)
                txtToMeasure_Validating(sender, null);
        }

        /// <summary>
        /// Removes the map graphics stored under this fixed key, tells the extension the activity
        /// form is gone, detaches the listeners and gives focus back to the application window.
        /// </summary>
        private void CreateRouteForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            var map = _application.GetMap();
            map.RemoveGraphics(new List<string> { "270CCF7B-8F38-4DD2-9C5B-C20A9371094E" });

            _ext.ActivityFormShow(false);
            InitEventListeners(false);
            SafeNativeMethods.SetFocus(new IntPtr(_application.hWnd));
        }

        /// <summary>
        /// Detaches before closing; FormClosed detaches again, which does no harm.
        /// </summary>
        private void buttonCancel_Click(object sender, EventArgs e)
        {
            InitEventListeners(false);
            Close();
        }

        /// <summary>
        /// With several route ID fields, opens a modal dialog owned by the process's main window;
        /// on OK its values replace _routeIdValues, are joined into the ID text and update the
        /// route ID cells and subtype-dependent cells.
        /// </summary>
        private void buttonOpenRteIdForm_Click(object sender, EventArgs e)
        {
            SetStatusMsg(txtRouteID, string.Empty);

            if (_network.RouteFieldNamesCount > 1)
            {
                MultipleRouteIdFieldsInputForm routeIdFieldsInputForm = new MultipleRouteIdFieldsInputForm(_ext, _network, _routeIdValues, txtRouteID.Text);
                IWin32Window win32Window = new Win32WindowWrapper(Process.GetCurrentProcess().MainWindowHandle);
                if (routeIdFieldsInputForm.ShowDialog(win32Window) == DialogResult.OK)
                {
                    _routeIdValues = routeIdFieldsInputForm.RouteIdValues;
                    txtRouteID.Text = _network.GetRouteId(_routeIdValues);
                    _cri.UpdateRouteIdCells(dgvRouteFields, routeIdFieldsInputForm.RouteIdFieldNamesAndValues);
                    _cri.ResetSubtypeDependentCells(dgvRouteFields, routeIdFieldsInputForm.RouteIdFieldNamesAndValues); //update any subtype dependent cells so fields can be editable or reset
                }
            }
        }

        /// <summary>
        /// Double-clicking a date box fills in today's date at midnight.
        /// </summary>
        private void txtStartDate_DoubleClick(object sender, EventArgs e)
        {
            var now = DateTime.Now;
            var dt = new DateTime(now.Year, now.Month, now.Day); //ignore the time, just use the date

            txtStartDate.Text = dt.ToString();
        }

        private void txtRetireDate_DoubleClick(object sender, EventArgs e)
        {
            var now = DateTime.Now;
            var dt = new DateTime(now.Year, now.Month, now.Day); //ignore the time, just use the date

            txtRetireDate.Text = dt.ToString();
        }

        #region event handler methods

        /// <summary>
        /// Attaches (true) or detaches (false) the handlers of the editor's stop editing and of the
        /// extension's centerline and redline selection changes. Detaching twice does no harm.
        /// </summary>
        private void InitEventListeners(bool attach)
        {
            // The editor may not expose the edit events interface, so stop editing is only hooked
            // when the cast works.
            var editEvents = _application.GetEditor() as ESRI.ArcGIS.Editor.IEditEvents_Event;
            if (attach)
            {
                if (editEvents != null)
                    editEvents.OnStopEditing += OnStopEditing;
                _ext.CenterlineSelectionChanged += CenterlineSelectionChg;
                _ext.RedlineSelectionChanged += RedlineSelectionChanged;
            }
            else
            {
                if (editEvents != null)
                    editEvents.OnStopEditing -= OnStopEditing;
                _ext.CenterlineSelectionChanged -= CenterlineSelectionChg;
                _ext.RedlineSelectionChanged -= RedlineSelectionChanged;
            }
        }

        /// <summary>
        /// When editing stops the form closes without writing anything, so the result stays Cancel.
        /// </summary>
        private void OnStopEditing(bool save)
        {
            InitEventListeners(false);
            Close();
        }

        #endregion

        #region private methods

        /// <summary>
        /// Displays a message in the status bar
        /// Note! TextBox requires setting the Tag. For the menu, no reference to a control is needed
        /// </summary>
        /// <param name="control"></param>
        /// <param name="msg"></param>
        private void SetStatusMsg(Control control, string msg)
        {
            // Status text always changes; the error icon only when a control is given, so a null
            // control posts a general message.
            toolStripStatusLabel2.Text = msg;
            if (control != null)
                errorProvider.SetError(control, msg);
        }

        /// <summary>
        /// center line selection has changed (eg. new center lines selected)
        /// set form accordingly
        /// </summary>
        private void CenterlineSelectionChg(object sender, CenterlineSelectionChangedEventArgs e)
        {
            // Marks the update as programmatic. Measures calculated earlier are cleared so the new
            // centerline length can replace them, while values from the sketch or typed by the
            // user are kept.
            _formLoading = true;
            if (_fromMSource != MeasureSource.FromEditSketchCenterline && _fromMSource != MeasureSource.FromUserInput)
            {
                txtFromMeasure.Text = string.Empty;
                _fromMSource = MeasureSource.NoSource;
            }
            if (_toMSource != MeasureSource.ToEditSketchCenterline && _toMSource != MeasureSource.ToUserInput)
            {
                txtToMeasure.Text = string.Empty;
                _toMSource = MeasureSource.NoSource;
            }
            SetMsBasedOnSelectedCenterlines(); // preset From and To Measures if possible based on the selected centerlines
            _formLoading = false;
        }

        /// <summary>
        /// redline selection has changed (eg. new redline selected)
        /// set form accordingly
        /// </summary>
        private void RedlineSelectionChanged(object sender, RedlineSelectionChangedEventArgs e)
        {
            _formLoading = true;
            InitReadRedlineFromExt();
            _formLoading = false;
        }

        /// <summary>
        /// With the centerline length L: both boxes empty gives From 0 and To L; only From set
        /// gives To = From + L; only To set gives From = To - L; both set leaves them as they are.
        /// </summary>
        private void SetMsBasedOnSelectedCenterlines()
        {
            double length, max;
            if (!GeometryHelper.GetSgTotalLengthInNetworkUnits3(_ext, out length, out max, out _shapeLengthType))
            {
                SetStatusMsg(null, Resources.NoCenterlinesSelected);
            }
            else
            {
                if (string.IsNullOrEmpty(txtFromMeasure.Text) && string.IsNullOrEmpty(txtToMeasure.Text))
                {
                    txtFromMeasure.Text = "0";
                    _fromMSource = MeasureSource.CalcFromBasedOnTo;
                    CalcToBasedOnFrom(length);
                    _toMSource = MeasureSource.CalcToBasedOnFrom;
                }
                else if (!string.IsNullOrEmpty(txtFromMeasure.Text) && string.IsNullOrEmpty(txtToMeasure.Text))
                {
                    CalcToBasedOnFrom(length);
                    _toMSource = MeasureSource.CalcToBasedOnFrom;
                }
                else if (string.IsNullOrEmpty(txtFromMeasure.Text) && !string.IsNullOrEmpty(txtToMeasure.Text))
                {
                    CalcFromBasedOnTo(length);
                    _fromMSource = MeasureSource.CalcFromBasedOnTo;
                }
            }
        }

        /// <summary>
        /// With To empty, From becomes 0; otherwise From is To minus the current centerline length,
        /// calculated again because the selection or To may have changed.
        /// </summary>
        private void buttonFromMCalc_Click(object sender, EventArgs e)
        {
            //need to recalc From as S could have turned up since, resp. ToM was altered
            double length, max;
            if (!GeometryHelper.GetSgTotalLengthInNetworkUnits3(_ext, out length, out max, out _shapeLengthType)) //needed for _shapeLengthType
            {
                SetStatusMsg(null, Resources.NoCenterlinesSelected);
            }
            else
            {
                if (string.IsNullOrEmpty(txtToMeasure.Text))
                {
                    txtFromMeasure.Text = "0";
                    _fromMSource = MeasureSource.FromSetToZero;
                }
                else
                {
                    CalcFromBasedOnTo(length);
                    _fromMSource = MeasureSource.CalcFromBasedOnTo;
                }
            }
        }

        /// <summary>
        /// An empty From is first set to 0, then To is always recalculated as From plus the current
        /// centerline length.
        /// </summary>
        private void buttonToMCalc_Click(object sender, EventArgs e)
        {
            //need to recalc To because From may have changed and S could have turned up since
            double length, max;
            if (!GeometryHelper.GetSgTotalLengthInNetworkUnits3(_ext, out length, out max, out _shapeLengthType)) //needed for _shapeLengthType
            {
                SetStatusMsg(null, Resources.NoCenterlinesSelected);
            }
            else
            {
                if (string.IsNullOrEmpty(txtFromMeasure.Text))
                {
                    txtFromMeasure.Text = "0";
                    _fromMSource = MeasureSource.FromSetToZero; // set FromM to zero because it was not set before.
                }
                CalcToBasedOnFrom(length);
                _toMSource = MeasureSource.CalcToBasedOnFrom;
            }
        }

        /// <summary>
        /// Any key press marks the measure as typed by the user, which protects it from being
        /// cleared when the centerline selection changes.
        /// </summary>
        private void txtFromMeasure_KeyPress(object sender, KeyPressEventArgs e)
        {
            _fromMSource = MeasureSource.FromUserInput;
        }

        private void txtToMeasure_KeyPress(object sender, KeyPressEventArgs e)
        {
            _toMSource = MeasureSource.ToUserInput;
        }

        /// <summary>
        /// Shows the measure's source description in the status bar, adding the length type in
        /// brackets when the value was calculated or set to zero.
        /// </summary>
        private void txtFromMeasure_MouseEnter(object sender, EventArgs e)
        {
            var msg = _fromMSource.GetEnumDescription();
            if (_fromMSource == MeasureSource.CalcFromBasedOnTo || _fromMSource == MeasureSource.FromSetToZero)
                msg += " (" + _shapeLengthType.GetEnumDescription() + ")";

            SetStatusMsg(null, msg);
        }

        private void txtToMeasure_MouseEnter(object sender, EventArgs e)
        {
            var msg = _toMSource.GetEnumDescription();
            if (_toMSource == MeasureSource.CalcToBasedOnFrom || _toMSource == MeasureSource.ToSetToZero)
                msg += " (" + _shapeLengthType.GetEnumDescription() + ")";

            SetStatusMsg(null, msg);
        }

        private void txtFromMeasure_Validating(object sender, CancelEventArgs e)
        {
            SetStatusMsg((TextBox)sender, string.Empty);
        }

        private void txtToMeasure_Validating(object sender, CancelEventArgs e)
        {
            SetStatusMsg((TextBox)sender, string.Empty);
        }

        /// <summary>
        /// Clears the ID's error first, then validates it; a valid ID also fills empty measure
        /// boxes from the centerlines.
        /// </summary>
        private void txtRouteID_Validating(object sender, CancelEventArgs e)
        {
            SetStatusMsg((TextBox)sender, string.Empty);
            if (_cri != null)
            {
                string errMsg;
                var valid = RouteUtils.ValidateInputRouteIdCreateRoute(_ext, RouteIdText, out errMsg);
                SetStatusMsg(txtRouteID, errMsg);
                if (valid)
                    SetMsBasedOnSelectedCenterlines();
            }
        }

        /// <summary>
        /// Checks the cell just left and shows its message, or clears the grid's error when it is
        /// valid.
        /// </summary>
        private void dgvRouteFields_CellLeave(object sender, DataGridViewCellEventArgs e)
        {
            string errMsg;
            if (_cri != null && !_cri.ValidateCellValue(dgvRouteFields, e.ColumnIndex, e.RowIndex, out errMsg))
            {
                SetStatusMsg((DataGridView)sender, errMsg);
                return;
            }

            SetStatusMsg((DataGridView)sender, string.Empty);
        }

        /// <summary>
        /// Does nothing if the length is NaN or infinite or To does not parse; e.g. To 100 and
        /// length 40 give From 60 in the network's measure format.
        /// </summary>
        private void CalcFromBasedOnTo(double tlInNet)
        {
            double tempM;
            if (!tlInNet.IsNaNOrInfinity() && double.TryParse(txtToMeasure.Text, out tempM))
                txtFromMeasure.Text = (tempM - tlInNet).ToString(_network.GetMeasureFormat());
        }

        /// <summary>
        /// Same rule in the other direction, e.g. From 10 and length 2.5 give To 12.5.
        /// </summary>
        private void CalcToBasedOnFrom(double tlInNet)
        {
            double tempMStart;
            if (!tlInNet.IsNaNOrInfinity() && double.TryParse(txtFromMeasure.Text, out tempMStart))
                txtToMeasure.Text = (tempMStart + tlInNet).ToString(_network.GetMeasureFormat());
        }

        #endregion

        /// <summary>
        /// Set only by a successful OK; the caller reads it after the dialog closes.
        /// </summary>
        public ActivityDataObject EditActivityData { get; set; }

        /// <summary>
        /// On leaving the box, a finite number with more decimals than the network's display
        /// precision is rounded away from zero and written back, e.g. 3.14159 at precision 2 gives
        /// 3.14; empty or non-numeric text gets an error marker.
        /// </summary>
        private void txtFromMeasure_Leave(object sender, EventArgs e)
        {
            SetStatusMsg(null, String.Empty);

            double tempM;
            var isNum = double.TryParse(txtFromMeasure.Text, out tempM);

            if (isNum && !tempM.IsNaNOrInfinity())
            {
                // Rounding only rewrites the text when the value changes, so the rewrite does not
                // move the caret in an already rounded value.
                var tempM2 = Math.Round(tempM, _network.MeasuresDisplayPrecision, MidpointRounding.AwayFromZero);
                if (tempM != tempM2)
                {
                    txtFromMeasure.Text = tempM2.ToString("0.###############"); //rounds automatically
                    SetStatusMsg(sender as TextBox, null);
                }
            }
            else
                SetStatusMsg(sender as TextBox, Resources.FromMeasureNotSetOrNotNumber);
        }

        /// <summary>
        /// Same rounding and error handling as for the From measure, applied to the To measure box.
        /// </summary>
        private void txtToMeasure_Leave(object sender, EventArgs e)
        {
            SetStatusMsg(null, String.Empty);

            double tempM;
            var isNum = double.TryParse(txtToMeasure.Text, out tempM);

            if (isNum && !tempM.IsNaNOrInfinity())
            {
                var tempM2 = Math.Round(tempM, _network.MeasuresDisplayPrecision, MidpointRounding.AwayFromZero);
                if (tempM != tempM2)
                {
                    txtToMeasure.Text = tempM2.ToString("0.###############");
                    SetStatusMsg(sender as TextBox, null);
                }
            }
            else
                SetStatusMsg(sender as TextBox, Resources.ToMeasureIsNotSetOrNotANumber);
        }
    }
}
