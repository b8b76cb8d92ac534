/*
 * Gathers the inputs for extending one route with the selected centerlines and, when OK succeeds,
 * hands back an ActivityDataObject in EditActivityData with DialogResult OK. The constructor binds
 * the route parameters control to a shared model, controller and set of locked routes, then
 * subscribes to editor, extension, control and model events. The OK button and the measure inputs
 * stay disabled until the current route id is in that locked set. Measures are filled from the
 * selected centerlines' length and the route's end measures, either when the route id changes or
 * when a calculate button is pressed. OK validates the inputs, checks the route lock again, saves
 * the redline and builds the data object; the FormClosed handler detaches every listener.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core;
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
    /// User inputs to extend an existing route with the chosen centerlines: the route, the
    /// effective date, the measures of the added part and whether the route is recalibrated
    /// downstream. On OK the redline and the activity data for the extend apply are filled.
    /// </summary>
    public partial class ExtendRouteForm : Form, IRouteEditForm
    {
        private readonly IApplication _application;
        private readonly HighwayDataManagementExtension _ext;
        /// <summary>
        /// Shared with the route parameters control through BindRouteParametersControl;
        /// SetControlsEnabled reads it to decide whether anything may be edited.
        /// </summary>
        private readonly HashSet<string> _lockedRoutes = new HashSet<string>();
        private RouteParametersModel _routeParametersModel;
        private readonly RouteParametersController _routeParametersController;
        /// <summary>
        /// The end the user picked when the geometry cannot tell; reset when the route or the
        /// chosen centerlines change.
        /// </summary>
        private ExtendingAt _chosenExtendingAt = ExtendingAt.Unknown;

        /// <summary>
        /// Stays null unless OK passes every check, so callers read it only after DialogResult is
        /// OK.
        /// </summary>
        public ActivityDataObject EditActivityData { get; set; }

        public ExtendRouteForm(IApplication application)
        {
            InitializeComponent();
            GlobalizationHelper.SetRightToLeft(this);
            // Only a fully successful OK sets OK.
            DialogResult = DialogResult.Cancel;
            _application = application;
            // The extension supplies the network, LRS, redline and selection that every later step
            // reads.
            _ext = application.GetHighwaysToolsSharedExt() as HighwayDataManagementExtension;

            _routeParametersModel = new RouteParametersModel { PrecisionDigits = _ext.Network.MeasuresDisplayPrecision };
            _routeParametersController = new RouteParametersController(_routeParametersModel, _application);

            // Binding happens before the listeners are attached, so model changes made while
            // binding reach no handler of this form.
            RouteEditFormHelper.BindRouteParametersControl(routeParametersControl, _application, _lockedRoutes, _routeParametersModel, _routeParametersController);

            ManageEventListeners(true);
            // Starting disabled means nothing can be entered until a route is locked.
            SetControlsEnabled(false);
            toolStripStatusLabel1.Text = "";
            routeParametersControl.DateError = "";
        }

        /// <summary>
        /// The detach branch undoes exactly what the attach branch adds, so the two calls must stay
        /// paired, and a handler added to one must be added to the other.
        /// </summary>
        private void ManageEventListeners(bool attach)
        {
            // Without an editor the stop-editing handler is neither attached nor detached.
            var editEvents = ESRI.Solutions.AdvancedLRS.UI.ExtensionMethods.ApplicationExtensionMethods.GetEditor(_application) as ESRI.ArcGIS.Editor.IEditEvents_Event;
            if (attach)
            {
                if (editEvents != null)
                    editEvents.OnStopEditing += OnStopEditing;
                _ext.CenterlineSelectionChanged += CenterlineSelectionChanged;
                routeParametersControl.ValidationChangedEvent += RouteParametersControl_ValidationChangedEvent;
                routeParametersControl.RouteLockChangedEvent += RouteParametersControl_RouteLockChangedEvent;
                routeParametersControl.MeasureCalculate += RouteParametersControl_MeasureCalculate;
                _routeParametersModel.PropertyChanged += RouteParametersModel_PropertyChanged;
            }
            else
            {
                if (editEvents != null)
                    editEvents.OnStopEditing -= OnStopEditing;
                _ext.CenterlineSelectionChanged -= CenterlineSelectionChanged;
                routeParametersControl.ValidationChangedEvent -= RouteParametersControl_ValidationChangedEvent;
                routeParametersControl.RouteLockChangedEvent -= RouteParametersControl_RouteLockChangedEvent;
                routeParametersControl.MeasureCalculate -= RouteParametersControl_MeasureCalculate;
                if (_routeParametersModel != null)
                    _routeParametersModel.PropertyChanged -= RouteParametersModel_PropertyChanged;
            }
        }

        /// <summary>
        /// Any stop of the edit session closes the form, whether or not edits are saved.
        /// </summary>
        private void OnStopEditing(bool save)
        {
            Close();
        }

        /// <summary>
        /// A new selection can change which route end the centerlines touch, so the user's earlier
        /// answer is dropped.
        /// </summary>
        private void CenterlineSelectionChanged(object sender, CenterlineSelectionChangedEventArgs e)
        {
            _chosenExtendingAt = ExtendingAt.Unknown;
            toolStripStatusLabel1.Text = "";
        }

        private void RouteParametersControl_ValidationChangedEvent(object sender, EventArgs e)
        {
            string error = routeParametersControl.ValidationError;
            toolStripStatusLabel1.Text = error;
            // A value of true here is still only a request: SetControlsEnabled also requires the
            // route to be locked.
            SetControlsEnabled(string.IsNullOrEmpty(error) && !string.IsNullOrEmpty(_routeParametersModel.RouteId));
        }

        private void RouteParametersControl_RouteLockChangedEvent(object sender, RouteParametersControl.RouteLockChangedEventArgs e)
        {
            // This is also gated by the locked-routes set.
            SetControlsEnabled(e.RouteLocked);
        }

        /// <summary>
        /// Both calculate buttons place the added part after or before the route from the length
        /// of the chosen centerlines.
        /// </summary>
        private void RouteParametersControl_MeasureCalculate(object sender, RouteParametersControl.MeasureCalculateEventArgs e)
        {
            // Marking the event handled tells the control that this form has supplied the
            // measures.
            e.Handled = true;
            CalculateExtensionMeasures(true);
        }

        private void RouteParametersModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "EffectiveDate":
                    RouteEditFormHelper.EffectiveDateChanged(_ext, _routeParametersModel, toolStripStatusLabel1, SetControlsEnabled);
                    break;
                case "RouteId":
                    // A new route means a new geometry, so the stored end choice no longer
                    // applies.
                    _chosenExtendingAt = ExtendingAt.Unknown;
                    // Measures are only filled in when none are set yet, so typed values survive.
                    if (_routeParametersModel.FromMeasure.IsNaNOrInfinity() && _routeParametersModel.ToMeasure.IsNaNOrInfinity())
                        CalculateExtensionMeasures(false);
                    break;
            }
        }

        /// <summary>
        /// Works out which end of the route the chosen centerlines extend. A touching end gives no
        /// gap length (null); an end reached across a gap gives the gap in network units. When the
        /// geometry cannot tell, the user is asked once if askUser is set.
        /// </summary>
        private ExtendingAt GetExtendingAt(string routeId, bool askUser, out double? gapLength)
        {
            // Stays null unless the geometry shows a gap.
            gapLength = null;
            ExtendingAt extendingWithGapAt;
            double gap;
            var extendingAt = GeometryHelper.DoesSourceGeoTouch(_ext, routeId, _routeParametersModel.EffectiveDate, out extendingWithGapAt, out gap);
            // A touching end takes priority over an end reached across a gap.
            if (extendingAt == ExtendingAt.AtBeginning || extendingAt == ExtendingAt.AtEnd)
                return extendingAt;
            if (extendingWithGapAt == ExtendingAt.AtBeginning || extendingWithGapAt == ExtendingAt.AtEnd)
            {
                gapLength = gap;
                return extendingWithGapAt;
            }

            // The user is asked only when nothing has been chosen yet, so repeated recalculations
            // do not prompt again until a reset.
            if (_chosenExtendingAt == ExtendingAt.Unknown && askUser)
            {
                using (var extendingRouteForm = new ExtendingRouteForm())
                {
                    extendingRouteForm.ShowDialog(this);
                    _chosenExtendingAt = extendingRouteForm.ExtendDirection;
                }
            }
            // This can still be Unknown, which callers treat as no direction set.
            return _chosenExtendingAt;
        }

        /// <summary>
        /// Places the added part at the route end it extends. At the end it starts a gap after the
        /// last measure; at the beginning it ends a gap before the first measure, or starts at the
        /// first measure when the route is recalibrated downstream. With the stepping gap
        /// calibration the gap is taken off the added length, as the extend apply does.
        /// </summary>
        private bool CalculateExtensionMeasures(bool askUser)
        {
            string routeId = _routeParametersModel.RouteId;
            if (string.IsNullOrEmpty(routeId) || !_routeParametersModel.EffectiveDate.HasValue)
                return false;

            double length, totalGapLength;
            ShapeLengthType shapeLengthType;
            // Fails when no centerlines are selected; length is their total in network units.
            if (!GeometryHelper.GetSgTotalLengthInNetworkUnits3(_ext, out length, out totalGapLength, out shapeLengthType))
            {
                toolStripStatusLabel1.Text = Resources.NoCenterlinesSelected;
                return false;
            }

            double? gapLength;
            var extendingAt = GetExtendingAt(routeId, askUser, out gapLength);
            if (extendingAt != ExtendingAt.AtBeginning && extendingAt != ExtendingAt.AtEnd)
            {
                toolStripStatusLabel1.Text = Resources.ExtendingDirectionNotSet;
                return false;
            }

            double firstM, lastM;
            CoreRouteUtils.GetRouteStartEndMeasures(_ext.PersistedNetworkFeatureClass, _ext.Lrs, _ext.Network, routeId, _ext.TemporalDate, out firstM, out lastM);
            double gap = gapLength ?? 0.0;
            // With stepping increment calibration the gap is counted inside the added length
            // instead of shifting the part.
            bool stepping = _ext.Network.GapCalibration == GapCalibrationType.SteppingIncrement;

            double fromM, toM;
            // Example at the end: lastM 10, gap 2 and length 5 give 12 to 17, or 12 to 15 with
            // stepping.
            if (extendingAt == ExtendingAt.AtEnd)
            {
                fromM = lastM + gap;
                toM = stepping ? fromM + length - gap : fromM + length;
            }
            else if (_routeParametersModel.IsRecalibrateRouteDownstream)
            {
                // Downstream recalibration puts the added part at the route's old start and
                // ignores any gap; firstM 0 and length 5 give 0 to 5.
                fromM = firstM;
                toM = firstM + length;
            }
            else
            {
                // Example at the beginning: firstM 0, gap 2 and length 5 give -7 to -2, or -5 to 0
                // with stepping.
                toM = stepping ? firstM : firstM - gap;
                fromM = toM - length;
            }

            // A NaN or infinite measure leaves the model's measures as they were.
            if (fromM.IsNaNOrInfinity() || toM.IsNaNOrInfinity())
                return false;

            // The model rounds to the display precision.
            _routeParametersModel.FromMeasure = fromM;
            _routeParametersModel.ToMeasure = toM;
            return true;
        }

        private void SetControlsEnabled(bool value)
        {
            // Controls stay disabled for any route that is not locked, whatever value the caller
            // passes.
            value = value && _lockedRoutes.Contains(_routeParametersModel.RouteId);
            routeParametersControl.RouteStartEndEnabled = value;
            btnOK.Enabled = value;
            cbxDoNotApplyEventBehaviors.Enabled = value;
        }

        /// <summary>
        /// Checks run in order and stop at the first failure; each failure writes its message to
        /// the status bar.
        /// </summary>
        private bool InputValidationOnOk(out ExtendingAt extendingAt, out double? gapLength)
        {
            extendingAt = ExtendingAt.Unknown;
            gapLength = null;

            if (!RouteEditFormHelper.ValidateNetworkRouteIdAndModel(_ext, _routeParametersModel, _routeParametersController, toolStripStatusLabel1))
                return false;

            // Equal measures are rejected as well, since an added part needs a positive span.
            if (_routeParametersModel.FromMeasure >= _routeParametersModel.ToMeasure)
            {
                toolStripStatusLabel1.Text = Resources.FromMeasureMustBeLessThanToMeasure;
                routeParametersControl.FromMeasureError = toolStripStatusLabel1.Text;
                return false;
            }

            if (!string.IsNullOrEmpty(routeParametersControl.ValidationError))
                return false;

            // Checked before the direction, because GetExtendingAt uses the selected centerlines.
            if (!RouteEditFormHelper.ValidateSelectedCenterlines(this, _ext, toolStripStatusLabel1))
                return false;

            // May show the direction dialog, so OK can prompt the user once.
            extendingAt = GetExtendingAt(_routeParametersModel.RouteId, true, out gapLength);
            if (extendingAt != ExtendingAt.AtBeginning && extendingAt != ExtendingAt.AtEnd)
            {
                toolStripStatusLabel1.Text = Resources.ExtendingDirectionNotSet;
                return false;
            }

            return true;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            ExtendingAt extendingAt;
            double? gapLength;
            if (!InputValidationOnOk(out extendingAt, out gapLength))
                return;

            var lrs = _ext.Lrs;
            var network = _ext.Network;
            var networkFeatureClass = _ext.PersistedNetworkFeatureClass;
            string routeId = _routeParametersModel.RouteId;

            // Without the lock the form closes with DialogResult still Cancel.
            if (!UserInputForActivityFormHelper.UserHasRouteLock(this, lrs, network, routeId))
            {
                btnCancel_Click(sender, null);
                return;
            }

            // Saved first, so that RedlineSelected on the next line returns the redline holding
            // these inputs.
            UserInputForActivityFormHelper.SaveInputValuesInTheRedline(_application, _routeParametersModel, null, routeParametersControl.RouteIdValues, ActivityTypes.ExtendRoute);
            var redline = _ext.RedlineSelected;

            var dataObject = new ActivityDataObject
            {
                ExtendingAt = extendingAt,
                GapLength = gapLength,
                DoNotApplyEventBehaviors = cbxDoNotApplyEventBehaviors.Checked
            };

            // Start and end of each connected group of the added centerlines, read back on the
            // rebuilt route for the edit log.
            var polylines = GeometryHelper.GetSelectedCenterlinesAsPolylines(_ext);
            // Groups of centerlines that touch each other; null or empty groups are dropped, and
            // each kept group contributes its from and to points.
            var connectedGroups = new RouteGeometryCheckerClass().GetConnectedGroups(polylines.ToArray());
            dataObject.ConnectedGroups = (connectedGroups ?? new IPolyline[0])
                .Where(group => group != null && !group.IsEmpty)
                .Select(group => new[] { group.FromPoint, group.ToPoint })
                .ToList();

            // Records the route's current end points before the extension changes them.
            RouteEditFormHelper.SetOriginalEndPoints(dataObject, _ext, lrs, networkFeatureClass, network, routeId, redline);

            // The route's measures before the extension, for the downstream recalibration and
            // the edit log.
            RouteEditFormHelper.StoreRouteStartEndMeasures(_ext, networkFeatureClass, lrs, network, routeId);

            // Set only after every step has succeeded.
            EditActivityData = dataObject;
            DialogResult = DialogResult.OK;
            Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void ExtendRouteForm_Load(object sender, EventArgs e)
        {
            // Paired with the call in FormClosed, so the extension knows whether an activity form
            // is open.
            _ext.ActivityFormShow(true);
        }

        private void ExtendRouteForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            _ext.ActivityFormShow(false);
            // Detaching here stops a closed form from receiving later selection or model events.
            ManageEventListeners(false);
            // Returns keyboard focus to the application's main window.
            SafeNativeMethods.SetFocus(new IntPtr(_application.hWnd));
        }
    }
}
