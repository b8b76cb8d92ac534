/*
 * Collects a route, an effective date, the route section to replace, new from and to measures and
 * a flag for event behaviors, and turns them into activity data for a realign. The constructor
 * binds the shared route parameters control and attaches handlers for edit-session end, centerline
 * selection, validation, route lock and model changes; closing the form detaches them. The enabled
 * state of the inputs always passes through SetControlsEnabled, which also requires the route to
 * be in the locked set shared with the control. On OK, validation runs first, then the redline is
 * written and a chain of preprocessing steps fills an ActivityDataObject, and the dialog returns
 * OK only if every step succeeds.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using ESRI.ArcGIS.Framework;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.UI.Utils;
using ESRI.Solutions.LocationReferencing.Core;
using ESRI.Solutions.RoadsAndHighways.Core.Classes;
using ESRI.Solutions.RoadsAndHighways.Core.Helpers;
using ESRI.Solutions.RoadsAndHighways.UI.Extension;
using ESRI.Solutions.RoadsAndHighways.UI.ExtensionMethods;
using ESRI.Solutions.RoadsAndHighways.UI.Properties;
using ESRI.Solutions.RoadsAndHighways.UI.Utils;
using SafeNativeMethods = ESRI.Solutions.RoadsAndHighways.UI.HelperClasses.SafeNativeMethods;

namespace ESRI.Solutions.RoadsAndHighways.UI.Forms
{
    /// <summary>
    /// User inputs to realign a route: the route, the effective date, the section of the route
    /// (from and to measure) that the chosen centerlines replace, the measures of the realigned
    /// part and whether the route is recalibrated downstream. On OK the redline and the activity
    /// data for the realign apply are filled.
    /// </summary>
    public partial class RealignRouteForm : Form, IRouteEditForm
    {
        private readonly IApplication _application;
        private readonly HighwayDataManagementExtension _ext;
        /// <summary>
        /// Shared by reference with the route parameters control through
        /// BindRouteParametersControl, so locks taken there are seen by SetControlsEnabled here.
        /// </summary>
        private readonly HashSet<string> _lockedRoutes = new HashSet<string>();
        private readonly RouteParametersModel _routeParametersModel;
        private readonly RouteParametersController _routeParametersController;

        /// <summary>
        /// The form sets this only at the very end of a successful OK, just before DialogResult
        /// becomes OK.
        /// </summary>
        public ActivityDataObject EditActivityData { get; set; }

        public RealignRouteForm(IApplication application)
        {
            InitializeComponent();
            GlobalizationHelper.SetRightToLeft(this);
            // Only a fully successful OK sets OK.
            DialogResult = DialogResult.Cancel;
            _application = application;
            // Every later use dereferences _ext directly, so the shared extension must be a
            // HighwayDataManagementExtension with a network set.
            _ext = application.GetHighwaysToolsSharedExt() as HighwayDataManagementExtension;

            _routeParametersModel = new RouteParametersModel { PrecisionDigits = _ext.Network.MeasuresDisplayPrecision };
            _routeParametersController = new RouteParametersController(_routeParametersModel, _application);

            // Bound before any listener is attached, so whatever the clearing changes in the model
            // does not yet reach RouteParametersModel_PropertyChanged.
            RouteEditFormHelper.BindRouteParametersControl(routeParametersControl, _application, _lockedRoutes, _routeParametersModel, _routeParametersController);

            ManageEventListeners(true);
            // Starts disabled because no route is locked yet.
            SetControlsEnabled(false);
            toolStripStatusLabel1.Text = "";
            routeParametersControl.DateError = "";
        }

        private void ManageEventListeners(bool attach)
        {
            // The editor may not expose edit events; then only the stop-editing handler is
            // skipped.
            var editEvents = ESRI.Solutions.AdvancedLRS.UI.ExtensionMethods.ApplicationExtensionMethods.GetEditor(_application) as ESRI.ArcGIS.Editor.IEditEvents_Event;
            if (attach)
            {
                if (editEvents != null)
                    editEvents.OnStopEditing += OnStopEditing;
                _ext.CenterlineSelectionChanged += CenterlineSelectionChanged;
                routeParametersControl.ValidationChangedEvent += RouteParametersControl_ValidationChangedEvent;
                routeParametersControl.RouteLockChangedEvent += RouteParametersControl_RouteLockChangedEvent;
                _routeParametersModel.PropertyChanged += RouteParametersModel_PropertyChanged;
            }
            else
            {
                // Mirrors the attach branch; FormClosed calls this with false so the extension,
                // control and model stop calling into a closed form.
                if (editEvents != null)
                    editEvents.OnStopEditing -= OnStopEditing;
                _ext.CenterlineSelectionChanged -= CenterlineSelectionChanged;
                routeParametersControl.ValidationChangedEvent -= RouteParametersControl_ValidationChangedEvent;
                routeParametersControl.RouteLockChangedEvent -= RouteParametersControl_RouteLockChangedEvent;
                _routeParametersModel.PropertyChanged -= RouteParametersModel_PropertyChanged;
            }
        }

        /// <summary>
        /// Ending the edit session closes the form whether or not edits were saved; DialogResult
        /// stays Cancel unless OK already finished.
        /// </summary>
        private void OnStopEditing(bool save)
        {
            Close();
        }

        /// <summary>
        /// A new selection changes the centerline length, so the realigned measures are recomputed
        /// and any old status message is cleared.
        /// </summary>
        private void CenterlineSelectionChanged(object sender, CenterlineSelectionChangedEventArgs e)
        {
            toolStripStatusLabel1.Text = "";
            CalculateNewMeasures();
        }

        private void RouteParametersControl_ValidationChangedEvent(object sender, EventArgs e)
        {
            string error = routeParametersControl.ValidationError;
            toolStripStatusLabel1.Text = error;
            // Enabling needs both no validation error and a route id; SetControlsEnabled then adds
            // the lock check.
            SetControlsEnabled(string.IsNullOrEmpty(error) && !string.IsNullOrEmpty(_routeParametersModel.RouteId));
        }

        private void RouteParametersControl_RouteLockChangedEvent(object sender, RouteParametersControl.RouteLockChangedEventArgs e)
        {
            // Even when RouteLocked is true, the controls stay disabled unless the route id is in
            // the locked set.
            SetControlsEnabled(e.RouteLocked);
        }

        private void RouteParametersModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "EffectiveDate":
                    // The helper receives SetControlsEnabled, so its enabling still goes through
                    // the lock check.
                    RouteEditFormHelper.EffectiveDateChanged(_ext, _routeParametersModel, toolStripStatusLabel1, SetControlsEnabled);
                    break;
                case "FromMeasure":
                    // Only the section's from measure feeds the calculation; a change to its to
                    // measure leaves the new measures as they are.
                    CalculateNewMeasures();
                    break;
            }
        }

        /// <summary>
        /// The realigned part starts at the from measure of the replaced section and runs for the
        /// length of the chosen centerlines. Nothing changes while either is unknown.
        /// </summary>
        private void CalculateNewMeasures()
        {
            double fromM = _routeParametersModel.FromMeasure;
            if (fromM.IsNaNOrInfinity())
                return;

            double length, totalGapLength;
            ShapeLengthType shapeLengthType;
            // If the length cannot be found, both text boxes keep their previous values.
            if (!GeometryHelper.GetSgTotalLengthInNetworkUnits3(_ext, out length, out totalGapLength, out shapeLengthType))
                return;

            txtNewFromMeasure.Text = fromM.ToString(_ext.Network.GetMeasureFormat());
            // Example: from measure 12.5 and centerline length 3.2 give 12.5 and 15.7, each
            // written with the network's measure format.
            txtNewToMeasure.Text = (fromM + length).ToString(_ext.Network.GetMeasureFormat());
        }

        private void SetControlsEnabled(bool value)
        {
            // A caller's true is overridden whenever the current route id is not in the locked
            // set.
            value = value && _lockedRoutes.Contains(_routeParametersModel.RouteId);
            routeParametersControl.RouteStartEndEnabled = value;
            txtNewFromMeasure.Enabled = value;
            txtNewToMeasure.Enabled = value;
            btnOK.Enabled = value;
            cbxDoNotApplyEventBehaviors.Enabled = value;
        }

        /// <summary>
        /// Checks run in order and stop at the first failure, which is shown in the status; the out
        /// values stay NaN unless both text boxes parse.
        /// </summary>
        private bool InputValidationOnOk(out double newFromM, out double newToM)
        {
            newFromM = double.NaN;
            newToM = double.NaN;

            if (!RouteEditFormHelper.ValidateNetworkRouteIdAndModel(_ext, _routeParametersModel, _routeParametersController, toolStripStatusLabel1))
                return false;

            // Equal measures are tested before the order check so the user gets the more specific
            // message.
            if (_routeParametersModel.FromMeasure == _routeParametersModel.ToMeasure)
            {
                toolStripStatusLabel1.Text = Resources.FromEqualToMeasure;
                routeParametersControl.FromMeasureError = toolStripStatusLabel1.Text;
                return false;
            }

            // The chosen centerlines run from the from measure to the to measure of the section.
            if (_routeParametersModel.FromMeasure > _routeParametersModel.ToMeasure)
            {
                toolStripStatusLabel1.Text = Resources.SplitFromGreaterThanSplitToMeasure;
                routeParametersControl.FromMeasureError = toolStripStatusLabel1.Text;
                return false;
            }

            // The control has already shown its own error, so the status is left unchanged here.
            if (!string.IsNullOrEmpty(routeParametersControl.ValidationError))
                return false;

            // double.TryParse uses the current culture, the same culture the measure format writes
            // with.
            if (!double.TryParse(txtNewFromMeasure.Text, out newFromM) || newFromM.IsNaNOrInfinity())
            {
                toolStripStatusLabel1.Text = Resources.FromMeasureNotSetOrNotNumber;
                txtNewFromMeasure.Focus();
                return false;
            }

            if (!double.TryParse(txtNewToMeasure.Text, out newToM) || newToM.IsNaNOrInfinity())
            {
                toolStripStatusLabel1.Text = Resources.ToMeasureIsNotSetOrNotANumber;
                txtNewToMeasure.Focus();
                return false;
            }

            // The realigned part must have positive length: 15.7 to 15.7 is rejected just like
            // 15.7 to 12.5.
            if (newFromM >= newToM)
            {
                toolStripStatusLabel1.Text = Resources.FromMeasureMustBeLessThanToMeasure;
                txtNewFromMeasure.Focus();
                return false;
            }

            // Checked last because it may show a gap prompt; answering No returns false without a
            // status message.
            if (!RouteEditFormHelper.ValidateSelectedCenterlines(this, _ext, toolStripStatusLabel1))
                return false;

            return true;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            double newFromM, newToM;
            if (!InputValidationOnOk(out newFromM, out newToM))
                return;

            var lrs = _ext.Lrs;
            var network = _ext.Network;
            var networkFeatureClass = _ext.PersistedNetworkFeatureClass;
            string routeId = _routeParametersModel.RouteId;

            // If the lock is no longer held, the form closes with DialogResult still Cancel.
            if (!UserInputForActivityFormHelper.UserHasRouteLock(this, lrs, network, routeId))
            {
                btnCancel_Click(sender, null);
                return;
            }

            // The redline takes the measures of the realigned part; the section of the route it
            // replaces goes into the split measures.
            var realignedPartModel = new RouteParametersModel
            {
                PrecisionDigits = _routeParametersModel.PrecisionDigits,
                EffectiveDate = _routeParametersModel.EffectiveDate,
                RouteId = routeId,
                FromMeasure = newFromM,
                ToMeasure = newToM,
                IsRecalibrateRouteDownstream = _routeParametersModel.IsRecalibrateRouteDownstream
            };
            // The redline is written before the preprocessing below, so it stays filled even when
            // a later step returns early.
            UserInputForActivityFormHelper.SaveInputValuesInTheRedline(_application, realignedPartModel, _routeParametersModel, routeParametersControl.RouteIdValues, ActivityTypes.RealignRoute);

            // The apply first works on the replaced section and swaps the realigned part's
            // measures back once the route is split.
            var redline = _ext.RedlineSelected;
            // Must come before SetOriginalEndPoints, which reads the redline's from and to
            // measures.
            redline.SwapFromToWithSplitFromIfRealign(_ext.ActivityType);

            var dataObject = new ActivityDataObject();
            // Each of these steps returns early on failure, leaving the form open with
            // DialogResult Cancel.
            if (!UserInputForActivityFormHelper.PreProcHelperGetXyAtMVals(dataObject, CorePublicConsts.ActivityNameRealignRoute, _ext, networkFeatureClass, lrs, network, redline))
                return;

            if (!UserInputForActivityFormHelper.GetOverlapsForRealign(this, _ext, _application, dataObject))
                return;

            if (!UserInputForActivityFormHelper.PreProcHelperFindCenterlinesAtXy(dataObject, _ext))
                return;

            RouteEditFormHelper.SetOriginalEndPoints(dataObject, _ext, lrs, networkFeatureClass, network, routeId, redline);

            // Whether the chosen centerlines start and end on the route or across a gap from it.
            var sourceGeometries = _ext.ConvertSelectedCenterlines();
            var routePolyline = _ext.GetRoutePolyline(routeId, _ext.TemporalDate);
            double xyTolerance = _ext.GetCpXyTolerance();
            // First and Last need at least one geometry; the check on OK already required chosen
            // centerlines.
            dataObject.IsFirstPointTouches = sourceGeometries.First().FromPointShpCopy().TouchesPolyline(routePolyline, xyTolerance);
            dataObject.IsLastPointTouches = sourceGeometries.Last().ToPointShpCopy().TouchesPolyline(routePolyline, xyTolerance);

            // Stores the route's first and last measure from before the edit on the extension.
            RouteEditFormHelper.StoreRouteStartEndMeasures(_ext, networkFeatureClass, lrs, network, routeId);

            dataObject.DoNotApplyEventBehaviors = cbxDoNotApplyEventBehaviors.Checked;

            EditActivityData = dataObject;
            // Set before Close so the caller reading DialogResult sees OK together with the filled
            // EditActivityData.
            DialogResult = DialogResult.OK;
            Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void RealignRouteForm_Load(object sender, EventArgs e)
        {
            // Paired with the false call in FormClosed so the extension knows when an activity
            // form is open.
            _ext.ActivityFormShow(true);
        }

        private void RealignRouteForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            _ext.ActivityFormShow(false);
            ManageEventListeners(false);
            // Gives keyboard focus back to the application's main window through its handle.
            SafeNativeMethods.SetFocus(new IntPtr(_application.hWnd));
        }
    }
}
