/*
 * Runs the dialog for reassigning a measured portion of one route (the source) onto another route
 * (the target). Two RouteParametersControl instances each get their own model and controller, and
 * model PropertyChanged handlers pass source changes to the target side. The source subcurve
 * between its From and To measures becomes the target model's SourcePolyline. Choosing either
 * route can fill in empty measures from where the two route shapes cross or from the gap between
 * them. OK runs InputValidationOnOk and the route-lock checks, writes the values to the redline
 * and builds EditActivityData, then hides this form behind ReassignRouteForm2, whose close result
 * decides whether this form closes with OK or Cancel or shows again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.UI.Utils;
using ESRI.Solutions.RoadsAndHighways.Core;
using ESRI.Solutions.RoadsAndHighways.Core.Classes;
using ESRI.Solutions.RoadsAndHighways.Core.ExtensionMethods.ArcGIS;
using ESRI.Solutions.RoadsAndHighways.Core.Helpers;
using ESRI.Solutions.RoadsAndHighways.UI.Extension;
using ESRI.Solutions.RoadsAndHighways.UI.ExtensionMethods;
using ESRI.Solutions.RoadsAndHighways.UI.HelperClasses;
using ESRI.Solutions.RoadsAndHighways.UI.Properties;
using ESRI.Solutions.RoadsAndHighways.UI.Utils;
using ESRI.ArcGIS.Framework;

// ReSharper disable once CheckNamespace
namespace ESRI.Solutions.RoadsAndHighways.UI.Forms
{
    public partial class ReassignRouteForm : Form, IRouteEditForm
    {
        /// <summary>
        /// Host application; each handler gets the shared highways extension, network and LRS
        /// through it on demand instead of caching them.
        /// </summary>
        private readonly IApplication _application;

        public ReassignRouteForm(IApplication application)
        {
            // Creates the controls with placeholder designer models. It must run first, because
            // every control property set below overwrites a designer value.
            InitializeComponent();
            this.SetRightToLeft();
            // Cancel is the default result. Only ReassignRouteForm2 closing with a result other
            // than Cancel, None or Retry changes it to OK.
            DialogResult = DialogResult.Cancel;
            _application = application;

            // Measures are shown with the network's display precision, so values typed and
            // computed here round the same way as the measures in the validation and formatting
            // code.
            _sourceRouteParametersModel = new RouteParametersModel
            {
                PrecisionDigits = _application.GetHighwaysToolsSharedExt().Network.MeasuresDisplayPrecision
            };
            // Each control gets its own controller over its own model, so ValidateModel in
            // InputValidationOnOk checks source and target separately.
            _sourceRouteParametersController = new RouteParametersController(_sourceRouteParametersModel, _application);

            // Both controls share this one HashSet instance, so a lock taken through either
            // control is seen by SetControlsEnabled. The field initializer has already run, so the
            // set is not null here even though it is declared below the constructor.
            sourceRouteParametersControl.LockedRoutes = _lockedRoutes;
            sourceRouteParametersControl.EffectiveDateLabel = Resources.EffectiveDateLabel;
            sourceRouteParametersControl.Model = _sourceRouteParametersModel;
            sourceRouteParametersControl.Controller = _sourceRouteParametersController;
            sourceRouteParametersControl.Application = _application;
            // This replaces the RetireRoute activity type that InitializeComponent gives the
            // source control.
            sourceRouteParametersControl.ActivityType =
                ActivityTypes.ReassignRoute;
            // Only the source side reports missing measure graphics as an error. The target side
            // sets the same flag to false below and also turns its measure graphics off.
            sourceRouteParametersControl.TreatMissingMeasureGraphicsAsError = true;
            sourceRouteParametersControl.ClearModelAndUI();

            // The target date starts as a copy of the source date. After that the EffectiveDate
            // case in SourceRouteParametersModel_PropertyChanged keeps it in step, so the target
            // control is never edited with a date of its own.
            _targetRouteParametersModel = new RouteParametersModel
            {
                PrecisionDigits = _application.GetHighwaysToolsSharedExt().Network.MeasuresDisplayPrecision,
                EffectiveDate = _sourceRouteParametersModel.EffectiveDate,
                IsRecalibrateRouteDownstream = false
            };
            _targetRouteParametersController = new RouteParametersController(_targetRouteParametersModel, _application);

            targetRouteParametersControl.LockedRoutes = _lockedRoutes;
            targetRouteParametersControl.EffectiveDateLabel = Resources.EffectiveDateLabel;
            targetRouteParametersControl.Model = _targetRouteParametersModel;
            targetRouteParametersControl.Controller = _targetRouteParametersController;
            targetRouteParametersControl.Application = _application;
            targetRouteParametersControl.ActivityType = ActivityTypes.ReassignRoute;
            targetRouteParametersControl.TreatMissingMeasureGraphicsAsError = false;
            // This error text replaces the designer's text and is used when the target control has
            // no source portion to work with.
            targetRouteParametersControl.NoSelectedGeometryError = Resources.SourceReassignPortionNotSpecified;
            targetRouteParametersControl.SetCalculateFromMButtonToolTip(Resources.CalculateFromMButtonToolTip);
            targetRouteParametersControl.SetCalculateToMButtonToolTip(Resources.CalculateToMButtonToolTip);
            // ClearModelAndUI runs before the listeners are attached on the lines below, so
            // clearing the models here does not reach this form's PropertyChanged handlers.
            targetRouteParametersControl.ClearModelAndUI();
            targetRouteParametersControl.IsDisplayMeasureGraphics = false;

            ManageSourceEventListeners(true);
            ManageTargetEventListeners(true);

            // SetControlsEnabled also requires both route ids to be in the lock set. With models
            // that were just cleared, OK and both checkboxes therefore start disabled.
            SetControlsEnabled(_lockedRoutes.Count == 1); // Don't have route lock, then do not enable fields
            toolStripStatusLabel1.Text = "";
            sourceRouteParametersControl.DateError = "";
            targetRouteParametersControl.DateError = "";
        }

        /// <summary>
        /// Route ids that the user currently holds a lock on. OK is usable only while both the
        /// source and target ids are in this set.
        /// </summary>
        private readonly HashSet<string> _lockedRoutes = new HashSet<string>();
        /// <summary>
        /// Settings of ReassignRouteForm2, kept when that form returns Retry and given back to the
        /// next instance so the user's choices survive the round trip.
        /// </summary>
        private List<string> _reassignRouteForm2Settings;
        /// <summary>
        /// Field values of the target route id, worked out in btnOK_Click and passed to
        /// ReassignRouteForm2. The field is cleared at the start of each OK so stale values are
        /// never passed on.
        /// </summary>
        private List<string> _targetRouteIds;

        private RouteParametersModel _sourceRouteParametersModel;
        private readonly RouteParametersController _sourceRouteParametersController;
        /// <summary>
        /// Becomes null when ManageTargetEventListeners(false) runs in Dispose.
        /// SetSourcePolylineForTargetModel and the MeasureCalculate handler check for that null.
        /// </summary>
        private RouteParametersModel _targetRouteParametersModel;
        private readonly RouteParametersController _targetRouteParametersController;

        private IContainer components;
        private GroupBox gbxReassignRouteParameters;
        private GroupBox gbxSourceRouteParameters;
        private RouteParametersControl sourceRouteParametersControl;
        private RouteParametersControl targetRouteParametersControl;
        private Button btnOK;
        private Button btnCancel;
        private StatusStrip statusStripStatus;
        private ToolStripStatusLabel toolStripStatusLabel1;
        private CheckBox cbxDoNotApplyEventBehaviors;
        private CheckBox cbxTransferCps;
        private FlowLayoutPanel flowLayoutPanel1;
        private TableLayoutPanel tableLayoutPanel2;

        /// <summary>
        /// Wires (true) or unwires (false) the source control and model handlers, and the editor's
        /// stop editing, which closes the form.
        /// </summary>
        private void ManageSourceEventListeners(bool attach)
        {
            // The editor is looked up again on every call and cast with as, so when it does not
            // expose IEditEvents_Event the stop-editing hook is skipped while the control and
            // model handlers are still wired.
            var editEvents = ESRI.Solutions.AdvancedLRS.UI.ExtensionMethods.ApplicationExtensionMethods.GetEditor(_application) as ESRI.ArcGIS.Editor.IEditEvents_Event;
            if (attach)
            {
                sourceRouteParametersControl.ValidationChangedEvent += SourceRouteParametersControl_ValidationChangedEvent;
                sourceRouteParametersControl.RouteLockChangedEvent += SourceRouteParametersControl_RouteLockChangedEvent;

                if (_sourceRouteParametersModel != null)
                    _sourceRouteParametersModel.PropertyChanged += SourceRouteParametersModel_PropertyChanged;

                if (editEvents != null)
                    editEvents.OnStopEditing += OnStopEditing;
            }
            else
            {
                sourceRouteParametersControl.ValidationChangedEvent -= SourceRouteParametersControl_ValidationChangedEvent;
                sourceRouteParametersControl.RouteLockChangedEvent -= SourceRouteParametersControl_RouteLockChangedEvent;

                if (_sourceRouteParametersModel != null)
                    _sourceRouteParametersModel.PropertyChanged -= SourceRouteParametersModel_PropertyChanged;

                if (editEvents != null)
                    editEvents.OnStopEditing -= OnStopEditing;
            }
        }

        /// <summary>
        /// Same wiring as the source side, plus the MeasureCalculate button event. Detaching also
        /// drops the target model reference, so only Dispose should call this with false.
        /// </summary>
        private void ManageTargetEventListeners(bool attach)
        {
            // Wire up the events with the specific UI elements
            if (attach)
            {
                targetRouteParametersControl.ValidationChangedEvent += TargetRouteParametersControl_ValidationChangedEvent;
                targetRouteParametersControl.RouteLockChangedEvent += TargetRouteParametersControl_RouteLockChangedEvent;
                targetRouteParametersControl.MeasureCalculate += targetRouteParametersControl_MeasureCalculate;

                // Wire up the events with the model
                if (_targetRouteParametersModel != null)
                    _targetRouteParametersModel.PropertyChanged += TargetRouteParametersModel_PropertyChanged;
            }
            else
            {
                targetRouteParametersControl.ValidationChangedEvent -= TargetRouteParametersControl_ValidationChangedEvent;
                targetRouteParametersControl.RouteLockChangedEvent -= TargetRouteParametersControl_RouteLockChangedEvent;
                targetRouteParametersControl.MeasureCalculate -= targetRouteParametersControl_MeasureCalculate;

                if (_targetRouteParametersModel != null)
                {
                    _targetRouteParametersModel.PropertyChanged -= TargetRouteParametersModel_PropertyChanged;
                    _targetRouteParametersModel = null;
                }
            }
        }

        /// <summary>
        /// Pushes source model changes to the target model. The case labels must match the model's
        /// property names exactly; any other name falls through the switch and does nothing.
        /// </summary>
        private void SourceRouteParametersModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The extension is cast and dereferenced without a null check, so this handler assumes
            // the highways extension is loaded.
            var ext = _application.GetHighwaysToolsSharedExt() as HighwayDataManagementExtension;
            var network = ext.Network;
            var lrs = ext.Lrs;

            switch (e.PropertyName)
            {
                // The target SourcePolyline is rebuilt before the measures are estimated, because
                // CalculateMsBasedOnRouteIntersection uses it, when set, as the captured source
                // geometry.
                case "RouteId":
                    {
                        SetSourcePolylineForTargetModel();

                        UpdateFromToMeasures();
                        break;
                    }
                // Changing a source measure only rebuilds the captured subcurve. Target measures
                // that were already computed stay as they are.
                case "FromMeasure":
                case "ToMeasure":
                    {
                        SetSourcePolylineForTargetModel();

                        break;
                    }

                case "EffectiveDate":
                    {
                        _targetRouteParametersModel.EffectiveDate = _sourceRouteParametersModel.EffectiveDate;
                        // Controls are disabled first so that a cleared date leaves OK disabled on
                        // the early return below. The redline date is also cleared until a valid
                        // date is known.
                        SetControlsEnabled(false);
                        if (ext.RedlineSelected != null)
                            ext.RedlineSelected.EffectiveDate = null;
                        if (!_sourceRouteParametersModel.EffectiveDate.HasValue)
                        {
                            toolStripStatusLabel1.Text = AdvancedLRS.UI.Properties.Resources.InvalidDate;
                            return;
                        }
                        // This call can still resolve to disabled, because SetControlsEnabled also
                        // requires both route ids to be locked.
                        SetControlsEnabled(true);
                        if (ext.RedlineSelected != null)
                            ext.RedlineSelected.EffectiveDate = _sourceRouteParametersModel.EffectiveDate;

                        // The persisted network feature class is rebuilt for the new date only
                        // when the network has a name. Measure translation and validation read it
                        // later.
                        if (network.Name != null)
                            ext.PersistedNetworkFeatureClass =
                                DynamicFeatureClass.GetNetworkFeatureClass(lrs, network, null);

                        toolStripStatusLabel1.Text = "";
                        break;
                    }
                case "IsRecalibrateRouteDownstream":
                case "IsUseWholeRoute":
                    {
                        /*do nothing*/
                        break;
                    }
            }
        }

        /// <summary>
        /// Estimates missing source and target measures once a source date is set. It stops at once
        /// when all four measures are finite, so measures the user entered are not replaced. Both
        /// routes are loaded at the source effective date, and the target route is fetched only
        /// when the source route was found.
        /// </summary>
        private void UpdateFromToMeasures()
        {
            if (!_sourceRouteParametersModel.EffectiveDate.HasValue)
                return;
            if (!_sourceRouteParametersModel.FromMeasure.IsNaNOrInfinity() &&
                !_sourceRouteParametersModel.ToMeasure.IsNaNOrInfinity() &&
                !_targetRouteParametersModel.FromMeasure.IsNaNOrInfinity() &&
                !_targetRouteParametersModel.ToMeasure.IsNaNOrInfinity())
                return;

            var ext = _application.GetHighwaysToolsSharedExt() as HighwayDataManagementExtension;
            IPolyline sourceRoutePolyline = null;
            if (!string.IsNullOrEmpty(_sourceRouteParametersModel.RouteId))
            {
                sourceRoutePolyline = ext.GetRoutePolyline(_sourceRouteParametersModel.RouteId,
                    _sourceRouteParametersModel.EffectiveDate);
            }
            IPolyline targetRoutePolyline = null;
            if (sourceRoutePolyline != null)
            {
                if (!string.IsNullOrEmpty(_targetRouteParametersModel.RouteId))
                {
                    targetRoutePolyline = ext.GetRoutePolyline(_targetRouteParametersModel.RouteId,
                        _sourceRouteParametersModel.EffectiveDate);
                }
                if (targetRoutePolyline != null)
                    CalculateMsBasedOnRouteIntersection(sourceRoutePolyline, targetRoutePolyline);
            }

            // The COM geometries fetched in this method are released once the calculation is done.
            sourceRoutePolyline.ReleaseComObject();
            targetRoutePolyline.ReleaseComObject();
        }

        /// <summary>
        /// Fills empty measures from how the source shape meets the target route. It uses the
        /// captured subcurve if there is one, otherwise the whole source route. No crossing means
        /// gap-based measures. Several crossings give a range between the lowest-M and highest-M
        /// crossing. One crossing at an end of the target extends before or after that end. One
        /// crossing at a boundary between target parts fills the gap.
        /// </summary>
        private void CalculateMsBasedOnRouteIntersection(IPolyline sourceRoutePolyline, IPolyline targetRoutePolyline)
        {
            // If either target measure is already set, nothing is changed, so a value the user
            // typed on the target side is never overwritten.
            if (!_targetRouteParametersModel.FromMeasure.IsNaNOrInfinity() ||
                !_targetRouteParametersModel.ToMeasure.IsNaNOrInfinity())
                return;

            var capturedPolyline = sourceRoutePolyline;
            if (_targetRouteParametersModel.SourcePolyline != null)
                capturedPolyline = _targetRouteParametersModel.SourcePolyline;

            // Bails out when the captured geometry cannot be intersected or either shape is empty.
            // In that case all measures stay NaN.
            if (!(capturedPolyline is ITopologicalOperator operatorCapturedSource) ||
                capturedPolyline.IsEmpty ||
                targetRoutePolyline == null || targetRoutePolyline.IsEmpty)
                return;

            // A 0-dimension intersection gives the points where the captured line crosses or
            // touches the target line, not shared segments.
            var intersectResult = operatorCapturedSource.Intersect(targetRoutePolyline, esriGeometryDimension.esriGeometry0Dimension);
            var collection = intersectResult as IGeometryCollection;
            List<IPoint> pointsInIntersection = new List<IPoint>();
            // The result is either a collection such as a multipoint, whose non-point members are
            // skipped, or a single point.
            if (collection != null)
            {
                for (int i = 0; i < collection.GeometryCount; i++)
                {
                    if (!(collection.Geometry[i] is IPoint curPoint))
                        continue;
                    pointsInIntersection.Add(curPoint);
                }
            }
            else
            {
                if (intersectResult is IPoint point)
                    pointsInIntersection.Add(point);
            }

            double sourceFrom1 = double.NaN;
            double sourceTo1 = double.NaN;
            // First and last M of the whole source route. They stay NaN if the polyline does not
            // expose IMSegmentation3.
            IMSegmentation3 m = sourceRoutePolyline as IMSegmentation3;
            if (m != null)
            {
                m.QueryFirstLastM(out sourceFrom1, out sourceTo1);
            }

            // The shapes do not meet, so target measures come from the gap. Source measures
            // default to the whole route only when both are still empty.
            if (pointsInIntersection.Count == 0)
            {
                SetMsBasedOnGapLength(capturedPolyline, targetRoutePolyline);
                if (!sourceFrom1.IsNaNOrInfinity() && !sourceTo1.IsNaNOrInfinity() &&
                    _sourceRouteParametersModel.FromMeasure.IsNaNOrInfinity() &&
                    _sourceRouteParametersModel.ToMeasure.IsNaNOrInfinity())
                {
                    _sourceRouteParametersModel.FromMeasure = sourceFrom1;
                    _sourceRouteParametersModel.ToMeasure = sourceTo1;
                }
                return;
            }

            // Sorted by ascending M, so index 0 is the lowest-M crossing and the last entry is the
            // highest.
            pointsInIntersection.Sort((IPoint first, IPoint second) => { return first.M.CompareTo(second.M); });
            var pointCapturedSource = pointsInIntersection[0];

            HighwayDataManagementExtension ext = _application.GetHighwaysToolsSharedExt() as HighwayDataManagementExtension;
            var network = ext.Network;
            var networkFeatureClass = ext.PersistedNetworkFeatureClass;

            // Scratch ref arguments for the QueryPointAndDistance calls below, which snap a point
            // onto a polyline and return the snapped point with its M on that line.
            double totalLength = 0;
            bool isZAware = false;
            double totalLengthInNetworkUnits = 0;

            IPoint pointTargetIntersection;
            pointTargetIntersection = new ESRI.ArcGIS.Geometry.PointClass();
            double distanceAlong1 = 0;
            // Snaps the lowest-M crossing onto the target route, so pointTargetIntersection
            // carries the target's own M at that location.
            targetRoutePolyline.QueryPointAndDistance(esriSegmentExtension.esriNoExtension, pointCapturedSource,
                false, pointTargetIntersection, ref distanceAlong1, ref totalLength, ref isZAware);

            if (pointsInIntersection.Count > 1)
            {
                var pointCapturedTarget = pointsInIntersection[pointsInIntersection.Count - 1];
                IPoint pointTargetMax = new ESRI.ArcGIS.Geometry.PointClass();
                targetRoutePolyline.QueryPointAndDistance(esriSegmentExtension.esriNoExtension, pointCapturedTarget,
                    false, pointTargetMax, ref distanceAlong1, ref totalLength, ref isZAware);

                // Source measures take the Ms of the first and last crossing only when the user
                // has set neither of them.
                if (_sourceRouteParametersModel.FromMeasure.IsNaNOrInfinity() &&
                    _sourceRouteParametersModel.ToMeasure.IsNaNOrInfinity())
                {
                    _sourceRouteParametersModel.FromMeasure = pointCapturedSource.M;
                    _sourceRouteParametersModel.ToMeasure = pointCapturedTarget.M;
                }
               
                // The captured part starts at the target's end and ends at its start, closing it
                // into a loop. The target range then starts at the larger snapped M and runs for
                // the captured length. For example, snapped Ms of 0 and 10 with a captured length
                // of 4 give target 10 to 14.
                if (capturedPolyline.FromPoint.TouchesPoint(targetRoutePolyline.ToPoint) &&
                    capturedPolyline.ToPoint.TouchesPoint(targetRoutePolyline.FromPoint))
                {
                    double capturedLengthInNetworkUnits =
                        GeometryHelper.TranslateValueToNetworkUnits(network, networkFeatureClass,
                            capturedPolyline.Length);
                    _targetRouteParametersModel.FromMeasure = Math.Max(pointTargetIntersection.M, pointTargetMax.M);
                    _targetRouteParametersModel.ToMeasure = _targetRouteParametersModel.FromMeasure + capturedLengthInNetworkUnits;
                    return;
                }
                // Otherwise the target range is simply the target Ms at the lowest and highest
                // crossing, for example 25 to 40.
                _targetRouteParametersModel.FromMeasure = pointTargetIntersection.M;
                _targetRouteParametersModel.ToMeasure = pointTargetMax.M;
                return;
            }
            else
            {
                // With a single crossing on a target that closes on itself, a source route
                // starting at the target's end is treated as meeting it at that end point, which
                // later leads to the "after the end" case.
                bool isSelfclosingLoop = targetRoutePolyline.IsSelfclosingLoop();
                if (isSelfclosingLoop && sourceRoutePolyline.FromPoint.TouchesPoint(targetRoutePolyline.ToPoint))
                {
                    pointCapturedSource = targetRoutePolyline.ToPoint;
                    pointTargetIntersection = targetRoutePolyline.ToPoint;
                }
               
            }

            // calculate based on gap
            double minMeasurePrecisionInStrings =
                Math.Pow(10, -1 * network.MeasuresDisplayPrecision);

            // Two Ms count as equal when they differ by less than 10 to the power of minus the
            // display precision, for example 0.001 at precision 3. The source length is taken
            // before it may be shortened below.
            var sourceTotalLength = sourceRoutePolyline.Length;
            double targetTo1;
            IMSegmentation3 m1;
            // If the crossing sits at the start or end of the source route, empty source measures
            // default to the whole route. Otherwise they run from the crossing M to the route end,
            // for example 4.2 to 10.
            if (!sourceFrom1.IsNaNOrInfinity() &&
                !sourceTo1.IsNaNOrInfinity() && !pointCapturedSource.M.IsNaNOrInfinity())
            {
                if ((Math.Abs(sourceFrom1 - pointCapturedSource.M) < minMeasurePrecisionInStrings) ||
                    (Math.Abs(sourceTo1 - pointCapturedSource.M) < minMeasurePrecisionInStrings)
                )
                {
                    if (_sourceRouteParametersModel.FromMeasure.IsNaNOrInfinity() &&
                        _sourceRouteParametersModel.ToMeasure.IsNaNOrInfinity())
                    {
                        _sourceRouteParametersModel.FromMeasure = sourceFrom1;
                        _sourceRouteParametersModel.ToMeasure = sourceTo1;
                    }
                }
                else
                {
                    if (_sourceRouteParametersModel.FromMeasure.IsNaNOrInfinity() &&
                        _sourceRouteParametersModel.ToMeasure.IsNaNOrInfinity())
                    {
                        _sourceRouteParametersModel.FromMeasure = pointCapturedSource.M;
                        _sourceRouteParametersModel.ToMeasure = sourceTo1;
                    }

                    // Recalculate sourcePolyline
                    var haveRecSourcePolyline = new PointClass();
                    double distAl = 0;
                    sourceRoutePolyline.QueryPointAndDistance(esriSegmentExtension.esriNoExtension,
                        pointCapturedSource, false, haveRecSourcePolyline, ref distAl, ref totalLength,
                        ref isZAware);
                    sourceTotalLength = sourceTotalLength - distAl;
                }
            }

            // First and last M of the target route. They stay NaN if it does not expose
            // IMSegmentation3.
            double targetFrom = double.NaN;
            targetTo1 = double.NaN;
            m1 = targetRoutePolyline as IMSegmentation3;
            if (m1 != null)
            {
                m1.QueryFirstLastM(out targetFrom, out targetTo1);
            }

            // The crossing is at the target's start or end, so the reassigned piece is attached
            // outside that end of the target range.
            if (!targetFrom.IsNaNOrInfinity() &&
                !targetTo1.IsNaNOrInfinity() && !pointTargetIntersection.M.IsNaNOrInfinity())
            {
                if ((Math.Abs(targetFrom - pointTargetIntersection.M) < minMeasurePrecisionInStrings) ||
                    (Math.Abs(targetTo1 - pointTargetIntersection.M) < minMeasurePrecisionInStrings))
                {
                    // The length to attach is the source route's geometric length (3D when
                    // Z-aware) in network units while either source measure is missing, otherwise
                    // the absolute source measure span.
                    if (_sourceRouteParametersModel.FromMeasure.IsNaNOrInfinity() ||
                        _sourceRouteParametersModel.ToMeasure.IsNaNOrInfinity())
                    {
                        var sourceLength = sourceRoutePolyline.IsZAware() ? (sourceRoutePolyline as ICurve3D).Length3D : sourceRoutePolyline.Length;
                        totalLengthInNetworkUnits = GeometryHelper.TranslateValueToNetworkUnits(network, networkFeatureClass,
                            sourceLength);
                    }
                    else
                    {
                        totalLengthInNetworkUnits = Math.Abs(_sourceRouteParametersModel.ToMeasure -
                                                             _sourceRouteParametersModel.FromMeasure);
                    }

                    // For example, with length 5, a crossing at target start 100 gives 95 to 100,
                    // and a crossing at target end 200 gives 200 to 205.
                    if (Math.Abs(targetFrom - pointTargetIntersection.M) < minMeasurePrecisionInStrings)
                    {
                        _targetRouteParametersModel.FromMeasure = targetFrom - totalLengthInNetworkUnits;
                        _targetRouteParametersModel.ToMeasure = targetFrom;
                        return;
                    }

                    _targetRouteParametersModel.FromMeasure = targetTo1;
                    _targetRouteParametersModel.ToMeasure = targetTo1 + totalLengthInNetworkUnits;
                    return;
                }
            }

            // Looks for the crossing at a boundary between target parts. Matching the start of
            // part i (i > 0) takes the previous part's end M as the gap start. Matching the end of
            // any part but the last leaves the gap start null.
            var targetCollection = targetRoutePolyline as IGeometryCollection;

            bool shouldCalculate = false;
            double? gapStartM = null;
            for (int i = 0; i < targetCollection.GeometryCount; i++)
            {
                var centerlinePath1 = targetCollection.Geometry[i] as IPath;
                if (i>0 && pointTargetIntersection.IsEqualByLocation(centerlinePath1.FromPoint))
                {
                    var geometry = targetCollection.Geometry[i - 1] as IPath;
                    gapStartM = geometry.ToPoint.M;
                    shouldCalculate = true;
                    break;
                }
                if (i < targetCollection.GeometryCount - 1 && pointTargetIntersection.IsEqualByLocation(centerlinePath1.ToPoint))
                {
                    shouldCalculate = true;
                    break;
                }

            }
            // When the crossing is at no part boundary, the target measures stay NaN for the user
            // to fill in.
            if (shouldCalculate)
                SetMsBasedOnGapLength(capturedPolyline, targetRoutePolyline, gapStartM);
        }

        /// <summary>
        /// Sets target measures for a source piece that does not touch the target.
        /// GetClosestPointInfo tells whether the piece lies before the target, after it, or in a
        /// middle gap, and the network's GapCalibration type sets how the gap changes the measures.
        /// Only one of the three position blocks runs, since the position has a single value.
        /// </summary>
        private void SetMsBasedOnGapLength(IPolyline sourceRoutePolyline, IPolyline targetRoutePolyline, double? gapStartM = null)
        {
            HighwayDataManagementExtension ext = _application.GetHighwaysToolsSharedExt() as HighwayDataManagementExtension;
            var network = ext.Network;

            double gapLength;

            double totalLengthSource, totalLengthInNetworkUnits;
            ShapeLengthType shapeLengthType;
            // If the length helper fails, the method returns and the target measures stay as they
            // were.
            if (!GeometryHelper.GetSgTotalLengthInNetworkUnits3(ext, sourceRoutePolyline, out totalLengthSource, out totalLengthInNetworkUnits, out shapeLengthType))
                return;

            ExtendingAt extendingWithGapAt;
            double firstM;

            GetClosestPointInfo(ext, sourceRoutePolyline, targetRoutePolyline, out extendingWithGapAt, out gapLength, out firstM);

            // The piece lies before the target start. For example, with firstM 0, gap 3 and length
            // 10, Euclidean calibration gives To -3 and From -13, while Fixed calibration gives To
            // 0 and From -10.
            if (extendingWithGapAt == ExtendingAt.AtBegin)
            {
                if (network.GapCalibration == GapCalibrationType.Fixed)
                {
                    _targetRouteParametersModel.ToMeasure = firstM;
                }
                else if (network.GapCalibration == GapCalibrationType.Proportional)
                {
                    _targetRouteParametersModel.ToMeasure = firstM + totalLengthInNetworkUnits;
                }
                else
                {
                    _targetRouteParametersModel.ToMeasure = firstM - gapLength;
                }
                _targetRouteParametersModel.FromMeasure = _targetRouteParametersModel.ToMeasure - totalLengthSource;
            }

            // The piece fills a gap between target parts. Without a gap start it runs from firstM
            // for its length. With gap start 50, gap 2 and length 10, Euclidean gives 52 to 62,
            // Fixed (gap set to 0) gives 50 to 60, and Proportional gives 52 to 60.
            if (extendingWithGapAt == ExtendingAt.Middle)
            {
                if (!gapStartM.HasValue)
                {
                    _targetRouteParametersModel.FromMeasure = firstM;
                    _targetRouteParametersModel.ToMeasure = _targetRouteParametersModel.FromMeasure + totalLengthSource;
                }
                else
                {
                    if (network.GapCalibration == GapCalibrationType.Fixed)
                        gapLength = 0;
                    _targetRouteParametersModel.FromMeasure = gapStartM.Value + gapLength;
                    _targetRouteParametersModel.ToMeasure = _targetRouteParametersModel.FromMeasure + totalLengthSource;
                    if (network.GapCalibration == GapCalibrationType.Proportional)
                        _targetRouteParametersModel.ToMeasure = _targetRouteParametersModel.FromMeasure + totalLengthSource - gapLength;
                }
            }

            // The piece lies after the target end. With firstM 100, gap 2 and length 10, From is
            // 102 and To is 110 under Fixed, or 112 under the other types.
            if (extendingWithGapAt == ExtendingAt.AtEnd)
            {
                _targetRouteParametersModel.FromMeasure = firstM + gapLength;

                if (network.GapCalibration == GapCalibrationType.Fixed)
                {
                    _targetRouteParametersModel.ToMeasure =
                        _targetRouteParametersModel.FromMeasure + totalLengthSource - gapLength;
                }
                else
                {
                    _targetRouteParametersModel.ToMeasure = _targetRouteParametersModel.FromMeasure + totalLengthSource;

                }
            }
        }

        /// <summary>
        /// Keeps the target model's SourcePolyline equal to the source route's subcurve between its
        /// From and To measures at the source date. The control, the estimates and
        /// InputValidationOnOk all read it, so it is cleared whenever the route id, either measure,
        /// the route shape or the subcurve is missing.
        /// </summary>
        private void SetSourcePolylineForTargetModel()
        {
            if (_targetRouteParametersModel == null)
                return;
            if (string.IsNullOrEmpty(_sourceRouteParametersModel.RouteId) ||
                _sourceRouteParametersModel.FromMeasure.IsNaNOrInfinity() ||
                _sourceRouteParametersModel.ToMeasure.IsNaNOrInfinity())
            {
                if (_targetRouteParametersModel.SourcePolyline != null)
                    _targetRouteParametersModel.SourcePolyline = null;
                return;
            }
            var ext = _application.GetHighwaysToolsSharedExt();

            IPolyline sourceLine = ext.GetRoutePolyline(_sourceRouteParametersModel.RouteId, _sourceRouteParametersModel.EffectiveDate);

            if (sourceLine.IsNullOrEmpty())
            {
                _targetRouteParametersModel.SourcePolyline = null;
                return;
            }

            // The subcurve comes back as a geometry collection. A collection with no parts counts
            // as no selection.
            var collection = (sourceLine as IMSegmentation3).GetSubcurveBetweenMs(_sourceRouteParametersModel.FromMeasure, _sourceRouteParametersModel.ToMeasure);
            if (collection.GeometryCount <= 0)
            {
                _targetRouteParametersModel.SourcePolyline = null;
                return;
            }

            _targetRouteParametersModel.SourcePolyline = collection as IPolyline;
        }

        /// <summary>
        /// The status bar shows the source control's current validation error, and an empty error
        /// clears it. Enabling also needs both route ids filled; SetControlsEnabled then also
        /// checks the locks.
        /// </summary>
        private void SourceRouteParametersControl_ValidationChangedEvent(object sender, EventArgs e)
        {
            var validationError  = sourceRouteParametersControl.ValidationError;
            toolStripStatusLabel1.Text = validationError;

            if (string.IsNullOrEmpty(validationError) &&
                !string.IsNullOrEmpty(_sourceRouteParametersModel.RouteId) &&
                !string.IsNullOrEmpty(_targetRouteParametersModel.RouteId))
                SetControlsEnabled(true);
            else
                SetControlsEnabled(false);
        }

        /// <summary>
        /// A lock change on either control feeds straight into SetControlsEnabled, which still
        /// requires both routes to be locked before enabling.
        /// </summary>
        private void SourceRouteParametersControl_RouteLockChangedEvent(object sender,
            RouteParametersControl.RouteLockChangedEventArgs e)
        {
            SetControlsEnabled(e.RouteLocked);
        }

        /// <summary>
        /// Only a new target route id triggers an estimate. Changes to target measures are left
        /// alone, so the user's edits are not recalculated.
        /// </summary>
        private void TargetRouteParametersModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var ext = _application.GetHighwaysToolsSharedExt() as HighwayDataManagementExtension;
            var network = ext.Network;
            var networkFeatureClass = ext.PersistedNetworkFeatureClass;
            var lrs = ext.Lrs;

            switch (e.PropertyName)
            {
                case "RouteId":
                    {
                        // UpdateFromToMeasures does nothing until the source date is set and at
                        // least one measure is still empty.
                        UpdateFromToMeasures();
                        break;
                    }
                case "FromMeasure":
                case "ToMeasure":
                    {
                        /*do nothing*/
                        break;
                    }

            }
        }

        /// <summary>
        /// Mirrors the source validation handler, but with the target control's error. Whichever
        /// control raised its event last decides the status text.
        /// </summary>
        private void TargetRouteParametersControl_ValidationChangedEvent(object sender, EventArgs e)
        {
            var validationError =
                targetRouteParametersControl.ValidationError;
            toolStripStatusLabel1.Text = validationError;

            if (string.IsNullOrEmpty(validationError) &&
                !string.IsNullOrEmpty(_sourceRouteParametersModel.RouteId) &&
                !string.IsNullOrEmpty(_targetRouteParametersModel.RouteId))
                SetControlsEnabled(true);
            else
                SetControlsEnabled(false);
        }

        private void TargetRouteParametersControl_RouteLockChangedEvent(object sender,
            RouteParametersControl.RouteLockChangedEventArgs e)
        {
            SetControlsEnabled(e.RouteLocked);
        }

        /// <summary>
        /// Handles the target Calculate From/To buttons. It derives one target measure from the
        /// other using the source span. If the other target measure is empty, the target becomes 0
        /// to span. For example, source 3 to 8 with target To 20 makes From 15. Nothing happens
        /// until both source measures are finite.
        /// </summary>
        private void targetRouteParametersControl_MeasureCalculate(object sender, RouteParametersControl.MeasureCalculateEventArgs e)
        {
            if (e == null ||
                _sourceRouteParametersModel == null || _targetRouteParametersModel == null ||
                _sourceRouteParametersModel.FromMeasure.IsNaNOrInfinity() ||
                _sourceRouteParametersModel.ToMeasure.IsNaNOrInfinity())
                return;

            double totalLength = Math.Abs(_sourceRouteParametersModel.ToMeasure - _sourceRouteParametersModel.FromMeasure);

            // 15 is the largest digit count that Math.Round accepts for a double, and it is used
            // when no network is available.
            int digits = 15;
            var network = _application.GetHighwaysToolsSharedExt().IfNotNull(ext => ext.Network);
            if (network != null)
                digits = network.MeasuresDisplayPrecision;

            if (e.IsFromMeasure)
            {
                if (_targetRouteParametersModel.ToMeasure.IsNaNOrInfinity())
                {
                    _targetRouteParametersModel.FromMeasure = 0d;
                    _targetRouteParametersModel.ToMeasure = Math.Round(totalLength, digits, MidpointRounding.AwayFromZero);
                }
                else
                {
                    _targetRouteParametersModel.FromMeasure =
                        Math.Round(_targetRouteParametersModel.ToMeasure - totalLength, digits, MidpointRounding.AwayFromZero);
                }
            }
            else
            {
                if (_targetRouteParametersModel.FromMeasure.IsNaNOrInfinity())
                {
                    _targetRouteParametersModel.FromMeasure = 0d;
                    _targetRouteParametersModel.ToMeasure = Math.Round(totalLength, digits, MidpointRounding.AwayFromZero);
                }
                else
                {
                    _targetRouteParametersModel.ToMeasure =
                        Math.Round(_targetRouteParametersModel.FromMeasure + totalLength, digits, MidpointRounding.AwayFromZero);
                }
            }

            // Handled is set only on the paths that wrote a value; the early return above leaves
            // it false.
            e.Handled = true;
        }

        /// <summary>
        /// Assigned only in btnOK_Click after every check has passed. Until then it stays null.
        /// </summary>
        public ActivityDataObject EditActivityData { get; set; }

        /// <summary>
        /// Closes the form when the edit session stops, whether the edits were saved or not.
        /// </summary>
        private void OnStopEditing(bool save) => Close();

        #region private methods

        /// <summary>
        /// A request to enable is turned into disable unless both the source and target route ids
        /// are in the lock set. An empty or null id is never in the set, so it also disables OK and
        /// both checkboxes.
        /// </summary>
        private void SetControlsEnabled(bool value)
        {
            if (value &&
                (!_lockedRoutes.Contains(_sourceRouteParametersModel.RouteId) ||
                !_lockedRoutes.Contains(_targetRouteParametersModel.RouteId))
            )
            {
                value = false;
            }

            btnOK.Enabled = value;
            cbxTransferCps.Enabled = value;
            cbxDoNotApplyEventBehaviors.Enabled = value;
        }

        /// <summary>
        /// Handlers are detached before the components are disposed. Source goes first, because
        /// detaching the target also sets the target model to null.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            ManageSourceEventListeners(false);
            ManageTargetEventListeners(false);

            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Closes with the Cancel result set in the constructor.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Runs in a fixed order: input checks, lock re-check, redline update, target id
        /// resolution, per-activity preprocessing, end points and whole-route detection, then
        /// handing over to ReassignRouteForm2. Any failed step returns with this form still open,
        /// except a lost lock, which closes it.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            if (!InputValidationOnOk())
                return;

            HighwayDataManagementExtension ext = _application.GetHighwaysToolsSharedExt() as HighwayDataManagementExtension;
            if (ext == null)
                return;

            var network = ext.Network;
            var networkFeatureClass = ext.PersistedNetworkFeatureClass;
            var lrs = ext.Lrs;

            //Checks if user that initialized route lock is still editing or undoing the edits. Stops the edit if other user has deleted row.
            if (!UserInputForActivityFormHelper.UserHasRouteLock(this, lrs, network, _sourceRouteParametersModel.RouteId) ||
                !UserInputForActivityFormHelper.UserHasRouteLock(this, lrs, network, _targetRouteParametersModel.RouteId))
            {
                // Losing either route lock closes the whole form as cancelled instead of just
                // blocking OK.
                btnCancel_Click(sender, null);
                return;
            }

            _targetRouteIds = null;

            // The redline is written before ValidateAndPreprocessPerActivityTypeOnOk, which reads
            // the redline's reassign route id and measures.
            UserInputForActivityFormHelper.SaveInputValuesInTheRedline(_application, _sourceRouteParametersModel,
                _targetRouteParametersModel,
                sourceRouteParametersControl.RouteIdValues, ActivityTypes.ReassignRoute);

            var routeIdFields = ext.GetRouteIdFields();
            // Target id values come from the control first. If there are none and the network has
            // more than one route id field, they are looked up from the existing route. As a last
            // resort the id string is parsed into its fields.
            List<string> routeIdValues = targetRouteParametersControl.RouteIdValues;
            if (routeIdValues == null &&
                network.GetRouteFieldNames(null).Count > 1)
                routeIdValues = RouteUtils.GetRouteIds(lrs, network, ext.PersistedNetworkFeatureClass,
                    ext.TemporalDate, _targetRouteParametersModel.RouteId);
            if (routeIdValues==null)
                routeIdValues =
                    network.ParseRouteId(_targetRouteParametersModel.RouteId, routeIdFields);
            _targetRouteIds = routeIdValues;
            if (!RouteUtils.DoesRouteExist(ext, _targetRouteParametersModel.RouteId, null))
            {
                var eventWithReassign = ext.RedlineSelected;
                eventWithReassign.SetRouteIdAsList(routeIdValues); // we create route under such RouteId
                ext.RedlineSelected2 = eventWithReassign;
            }

            //Ok button handling per activity type
            ActivityDataObject locEditValues;
            if (!ValidateAndPreprocessPerActivityTypeOnOk(out locEditValues))
                return;

            // Map points at the source From and To measures on the source route, read at the
            // extension's temporal date.
            locEditValues.OrigFromPnt = CpQueryHelper.GetPointAtM(lrs, networkFeatureClass, network, _sourceRouteParametersModel.RouteId, _sourceRouteParametersModel.FromMeasure, false, ext.TemporalDate);
            locEditValues.OrigToPnt = CpQueryHelper.GetPointAtM(lrs, networkFeatureClass, network, _sourceRouteParametersModel.RouteId, _sourceRouteParametersModel.ToMeasure, true, ext.TemporalDate);
            // User from,to selections over the gap.
            if (CpQueryHelper.FlipGapEndpoints(ext, locEditValues.OrigFromPnt, locEditValues.OrigToPnt))
            {
                // When the helper reports that the chosen From and To straddle a gap, the two
                // points are swapped.
                var origTmpPointForSwap = locEditValues.OrigToPnt;
                locEditValues.OrigToPnt = locEditValues.OrigFromPnt;
                locEditValues.OrigFromPnt = origTmpPointForSwap;
            }
            

            double networkMIn2, networkMax2;
            // Start and end measures of the whole source route in the network.
            CoreRouteUtils.GetRouteStartEndMeasures(networkFeatureClass, ext.Lrs, network, _sourceRouteParametersModel.RouteId, ext.TemporalDate, out networkMIn2, out networkMax2);

            // A selection that matches both route ends within the calibration-point M tolerance
            // retires the whole route. For example, with route 0 to 10 and tolerance 0.001, 0.0005
            // to 9.9995 qualifies. This only ever sets RetireWhole to true and never resets it.
            if (Math.Abs(_sourceRouteParametersModel.FromMeasure - networkMIn2) < ext.GetCalPntMTolerance() &&
                Math.Abs(_sourceRouteParametersModel.ToMeasure - networkMax2) < ext.GetCalPntMTolerance())
            {
                locEditValues.RetireWhole = true;
            }


            // The extension keeps the source route's full measure range.
            ext.FirstM = networkMIn2;
            ext.LastM = networkMax2;

            //make all the common requested settings
            locEditValues.TransferCpsToTargetRoute = cbxTransferCps.Checked;
            locEditValues.DoNotApplyEventBehaviors = cbxDoNotApplyEventBehaviors.Checked;

            //store as to be picked up when the sketch activity completes
            EditActivityData = locEditValues;

            // The final outcome is decided in ReassignRouteForm2_FormClosed, not here.
            ShowEditAttributesForm(ext, lrs, network);
            return;
        }

        /// <summary>
        /// Opens the follow-up form on the target route's feature, or on the source route's feature
        /// when no target route exists yet. The follow-up form takes over this form's size and
        /// position and any saved settings, and this form is hidden while it is open.
        /// </summary>
        private void ShowEditAttributesForm(HighwayDataManagementExtension extension, Lrs lrs, Network network)
        {
            var routeRepository = new NetworkRouteRepository(lrs, network.NetworkId, false) { TemporalViewDate = extension.TemporalDate };

            IFeature targetRoute = null;
            var resultRoute = routeRepository.GetSingleByRouteId(_targetRouteParametersModel.RouteId);
            if (resultRoute == null)
                resultRoute = routeRepository.GetSingleByRouteId(_sourceRouteParametersModel.RouteId);
            if (resultRoute != null)
                targetRoute = extension.PersistedNetworkFeatureClass.GetFeature(resultRoute.ObjectId);

            var form =
                new ReassignRouteForm2(_application, targetRoute, _targetRouteParametersModel.RouteId,
                        _targetRouteIds)
                    {UserDefinedSettings = _reassignRouteForm2Settings};
            form.RestoreUserDefinedSettings();
            form.Size = this.Size;
            form.Location = this.Location;
            this.Visible = false;
            // The close handler is attached before Show, so every way the follow-up form closes is
            // handled.
            form.FormClosed += ReassignRouteForm2_FormClosed;
            form.Show(this);
        }

        /// <summary>
        /// Turns the follow-up form's result into this form's result. Cancel or None closes as
        /// cancelled, Retry brings this form back with the follow-up form's settings, size and
        /// position, and any other result closes with OK. The handler is removed first, so each
        /// follow-up form is handled once.
        /// </summary>
        private void ReassignRouteForm2_FormClosed(object sender, FormClosedEventArgs e)
        {
            var form = sender as ReassignRouteForm2;
            if (form == null)
                return;

            form.FormClosed -= ReassignRouteForm2_FormClosed;

            var dlgRes = form.DialogResult;
            switch (dlgRes)
            {
                case DialogResult.Cancel:
                case DialogResult.None:

                    DialogResult = DialogResult.Cancel;
                    Close();
                    break;
                case DialogResult.Retry:
                    {
                        _reassignRouteForm2Settings = form.UserDefinedSettings;

                        this.Size = form.Size;
                        this.Location = form.Location;

                        this.Visible = true; // returning to this form will make it visible
                        return;
                    }
                default:

                    DialogResult = DialogResult.OK;
                    Close();
                    break;
            }
        }

        /// <summary>
        /// Runs the OK checks in order, and each failure writes a status message or asks the user.
        /// A Yes to some prompts returns true straight away, which skips every check after it. The
        /// method can also swap the source From and To measures.
        /// </summary>
        private bool InputValidationOnOk()
        {

            var ext = _application.GetHighwaysToolsSharedExt() as HighwayDataManagementExtension;
            var network = ext.Network;

            if (ext.PersistedNetworkFeatureClass == null || ext.Network == null)
            {
                toolStripStatusLabel1.Text = Resources.NoNetworkSelected;
                return false;
            }

            string message;

            // verify route is selected 
            if (!RouteUtils.ValidateInputRouteId(ext, _sourceRouteParametersModel.RouteId, out message))
            {
                toolStripStatusLabel1.Text = message;
                return false;
            }


            RouteParametersController.RouteParametersModelErrors errors;

            errors = _sourceRouteParametersController.ValidateModel();
            if (errors != RouteParametersController.RouteParametersModelErrors.Undefined)
            {
                toolStripStatusLabel1.Text = RouteParametersController.GetErrorMessage(errors);
                return false;
            }
            // Reversed source measures are swapped in the model, for example 8 to 3 becomes 3 to
            // 8, unless the whole route is used. Later checks and btnOK_Click see the swapped
            // order.
            if (!_sourceRouteParametersModel.IsUseWholeRoute)
            {
                if (_sourceRouteParametersModel.FromMeasure > _sourceRouteParametersModel.ToMeasure)
                {
                    var swapValue = _sourceRouteParametersModel.FromMeasure;
                    _sourceRouteParametersModel.FromMeasure = _sourceRouteParametersModel.ToMeasure;
                    _sourceRouteParametersModel.ToMeasure = swapValue;
                }
            }
            errors = _targetRouteParametersController.ValidateModel();
            if (errors != RouteParametersController.RouteParametersModelErrors.Undefined)
            {
                toolStripStatusLabel1.Text =
                    RouteParametersController.GetErrorMessage(errors);
                return false;
            }

            toolStripStatusLabel1.Text = "";

            //verify we have a valid date
            if (!string.IsNullOrEmpty(sourceRouteParametersControl.ValidationError))
            {
                // Returns false with the status bar cleared by the line above, so the message
                // shown is the control's own error.
                return false;
            }

            // see if we are trying to assign to same route
            if (_sourceRouteParametersModel.RouteId == _targetRouteParametersModel.RouteId)
            {
                toolStripStatusLabel1.Text = Resources.SameRouteId;
                return false;
            }


            // The captured source subcurve and the target route, both taken at the source
            // effective date.
            var sourcePolyline = _targetRouteParametersModel.SourcePolyline;
            var polylineTarget = ext.GetRoutePolyline(_targetRouteParametersModel.RouteId, _sourceRouteParametersModel.EffectiveDate);

            // A captured piece that closes on itself is accepted only when one of its ends touches
            // an end of the target route.
            if (!sourcePolyline.IsNullOrEmpty() && !polylineTarget.IsNullOrEmpty() &&
                sourcePolyline.IsSelfclosingLoop() && !polylineTarget.FromPoint.TouchesPoint(sourcePolyline.ToPoint) && !polylineTarget.ToPoint.TouchesPoint(sourcePolyline.FromPoint))
            {
                toolStripStatusLabel1.Text = Resources.CannotReassignSelfClosingLoopRoute;
                return false;
            }

            var sourcePolylineTo = ext.GetRoutePolyline(_sourceRouteParametersModel.RouteId, ext.TemporalDate);

            double tolerance = ext.GetCalPntMTolerance();
            IPolyline trunk, branch;
            bool isPrimaryCl;
            // For a lollipop-shaped source route, the part to check is the branch when isPrimaryCl
            // is true and the trunk otherwise. Both measures lying strictly inside that part,
            // shrunk by the tolerance at each end, are rejected. For example, with part Ms 10 to
            // 20 and tolerance 0.5, the rejected range is anything within 10.5 to 19.5.
            var isLollipop = LollipopUtils.IsLollipop(sourcePolylineTo, out trunk, out branch, out isPrimaryCl);
            if (isLollipop)
            {
                var branchToUse = isPrimaryCl ? branch : trunk;
                double lolipopFromCoercedToLineToleranceTopo = Math.Min(branchToUse.FromPoint.M, branchToUse.ToPoint.M) + tolerance; // allow TO/FROM to be within specified detla of branch edge
                double lolipopToCoercedToLineToleranceTopo = Math.Max(branchToUse.FromPoint.M, branchToUse.ToPoint.M) - tolerance; // allow TO/FROM to be within specified detla of branch edge
                if ((_sourceRouteParametersModel.FromMeasure > lolipopFromCoercedToLineToleranceTopo && _sourceRouteParametersModel.FromMeasure < lolipopToCoercedToLineToleranceTopo) &&
                    (_sourceRouteParametersModel.ToMeasure > lolipopFromCoercedToLineToleranceTopo && _sourceRouteParametersModel.ToMeasure < lolipopToCoercedToLineToleranceTopo))
                {
                    toolStripStatusLabel1.Text = string.Format(Resources.ResultBranchedRoute, Resources.Reassignment);
                    sourceRouteParametersControl.FromMeasureError = toolStripStatusLabel1.Text; // required to enable the spin buttons to change the value
                    return false;
                }
                // A From inside the trunk with a To at the trunk end, or a To inside the branch
                // with a From at the branch start, would leave a gapped lollipop, so it is
                // rejected.
                if (isPrimaryCl)
                {
                    if (_sourceRouteParametersModel.FromMeasure > trunk.FromPoint.M + tolerance && _sourceRouteParametersModel.FromMeasure < trunk.ToPoint.M - tolerance &&
                        Math.Abs(_sourceRouteParametersModel.ToMeasure - trunk.ToPoint.M) < tolerance)
                    {
                        toolStripStatusLabel1.Text = string.Format(Resources.ResultGappedLollipopRoute, Resources.Reassignment);
                        sourceRouteParametersControl.FromMeasureError = toolStripStatusLabel1.Text;
                        return false;
                    }

                }
                else
                {
                    if (_sourceRouteParametersModel.ToMeasure > branch.FromPoint.M + tolerance && _sourceRouteParametersModel.ToMeasure < branch.ToPoint.M - tolerance &&
                        Math.Abs(_sourceRouteParametersModel.FromMeasure - branch.FromPoint.M) < tolerance)
                    {
                        toolStripStatusLabel1.Text = string.Format(Resources.ResultGappedLollipopRoute, Resources.Reassignment);
                        sourceRouteParametersControl.FromMeasureError = toolStripStatusLabel1.Text;
                        return false;
                    }
                }
            }

            // A source result that would not be monotonic is only a warning: No stops OK, and Yes
            // goes on to the remaining checks.
            if (RouteUtils.IsNonMonotonic(ext, _sourceRouteParametersModel.RouteId, _sourceRouteParametersModel.LowerMeasure, _sourceRouteParametersModel.HigherMeasure, _sourceRouteParametersModel.IsRecalibrateRouteDownstream))
            {
                if (MessageBox.Show(this, Resources.RetirementResultsInNonMonotonicRouteProceedYesNo, AdvancedLRS.UI.Properties.Resources.Question,
                             MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                {
                    return false;
                }
            }

            double sourceTotalLength = 0;
            double totalLengthInNetworkUnits = 0;
            ShapeLengthType shapeLengthType;
            // The captured length in network units being at least the target span (and above zero)
            // asks the user. For example, length 5 with target 0 to 4 or 0 to 5 asks. Yes returns
            // true and skips the gap, overlap and calibration point checks.
            if (GeometryHelper.GetSgTotalLengthInNetworkUnits3(ext, _targetRouteParametersModel.SourcePolyline, out sourceTotalLength, out totalLengthInNetworkUnits, out shapeLengthType) &&
                totalLengthInNetworkUnits >= _targetRouteParametersModel.ToMeasure - _targetRouteParametersModel.FromMeasure && totalLengthInNetworkUnits > 0)
            {
                message = string.Format(Resources.FromToMeasuresSmallerRange, totalLengthInNetworkUnits.ToString(network.GetMeasureFormat())) + Environment.NewLine + Resources.CreateNonMonotonicRouteYesNo;
                if (MessageBox.Show(this, message, AdvancedLRS.UI.Properties.Resources.Question,
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    return true;

                return false;

            }

            // With gap warnings on, the source subcurve and the target subcurve (each falling back
            // to the whole route) are compared. The target gets a new gap when they share no
            // segment or the source piece has several parts. The source gets a new gap when a
            // middle portion is taken, depending on the part counts.
            if ((ext as HighwayDataManagementExtension).WarnAboutGaps)
            {
                var targetPolyline = ext.GetRoutePolyline(_targetRouteParametersModel.RouteId, _targetRouteParametersModel.EffectiveDate);
                var sourcePolyline1 = ext.GetRoutePolyline(_sourceRouteParametersModel.RouteId, _sourceRouteParametersModel.EffectiveDate);
                var subpolylineSource = sourcePolyline1.GetSubcurveBetweenMs(_sourceRouteParametersModel.FromMeasure, _sourceRouteParametersModel.ToMeasure);
                if (subpolylineSource == null)
                    subpolylineSource = sourcePolyline1;
                ESRI.ArcGIS.Geometry.ITopologicalOperator operatorSubpolylineSource =
                    subpolylineSource as ESRI.ArcGIS.Geometry.ITopologicalOperator;
                var subpolylineTarget = targetPolyline.GetSubcurveBetweenMs(_targetRouteParametersModel.FromMeasure,
                    _targetRouteParametersModel.ToMeasure);
                if (subpolylineTarget == null) //probably will never happen but just in case
                    subpolylineTarget = targetPolyline;
                IGeometry intercectionSubpolylines = null;
                if (subpolylineTarget!=null)
                    intercectionSubpolylines = operatorSubpolylineSource.Intersect(subpolylineTarget,
                        esriGeometryDimension.esriGeometry1Dimension);
                if (operatorSubpolylineSource != null && operatorSubpolylineSource != null && subpolylineSource != null
                    && !subpolylineSource.IsEmpty)
                {
                    var resultCollection = sourcePolyline1 as IGeometryCollection;
                    var sourceCollection = subpolylineSource as IGeometryCollection;
                    int resultBranchesCount = resultCollection.GeometryCount;
                    int gapBranchesCount = sourceCollection.GeometryCount;
                    bool newTarget = false;
                    bool newSource = false;
                    //Checking if intesection of source and target subpolylines are gapped
                    if (intercectionSubpolylines != null)
                    {
                        if (intercectionSubpolylines.IsEmpty || gapBranchesCount > 1)
                            newTarget = true;
                    }
                    else if (gapBranchesCount > 1)
                        newTarget = true;

                    if (CoreRouteUtils.UsingRouteMiddlePortion(ext, subpolylineSource, sourcePolyline1))
                    {
                        if (gapBranchesCount > 1) //processing from middle
                        {
                            // For each source part whose rounded end M is below the absolute To
                            // measure, newSource is set again, so the last such part decides. It
                            // is false only when the piece has as many parts as the whole route.
                            for (var i = 0; i < sourceCollection.GeometryCount; i++)
                            {
                                double pathToPoint =
                                    Math.Round(((IPath) sourceCollection.Geometry[i]).ToPoint.M, _sourceRouteParametersModel.PrecisionDigits);
                                if (Math.Abs(_sourceRouteParametersModel.ToMeasure) > pathToPoint)
                                {
                                    if (resultBranchesCount == gapBranchesCount)
                                        newSource = false;
                                    else
                                        newSource = true;
                                }
                            }
                        }
                        else
                            newSource = true; //processing from middle
                    }
                    // The prompt names whichever gaps would be created, and any answer other than
                    // Yes stops OK.
                    if (newSource || newTarget)
                    {
                        if (newSource && newTarget)
                        {
                            message = string.Format(Resources.GapsPromptReassignNewTargetAndSourceGap);
                        }
                        else if (newSource)
                        {
                            message = string.Format(Resources.GapsPromptReassignNewSourceGap);
                        }
                        else if (newTarget)
                        {
                            message = string.Format(Resources.GapsPromptReassignNewTargetGap);
                        }
                        if (MessageBox.Show(this, message, ext.ActivityValue,
                                MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                        {
                            return false;
                        }
                    }
                }
            }



            // When the captured piece shares no segment with the target and a target measure lies
            // inside the target's current range, there must be a calibration point at that
            // measure, within tolerance. Without one the user is asked, and Yes returns true.
            ITopologicalOperator operatorSourcePolyline =
                sourcePolyline as ITopologicalOperator;
            if (operatorSourcePolyline != null && !sourcePolyline.IsEmpty && polylineTarget != null && !polylineTarget.IsEmpty)
            {
                var intersectResult = operatorSourcePolyline.Intersect(polylineTarget, esriGeometryDimension.esriGeometry1Dimension);

                if (intersectResult == null || intersectResult.IsEmpty)
                {
                    double targetFrom;
                    double targetTo;
                    (polylineTarget as IMSegmentation3).QueryFirstLastM(out targetFrom, out targetTo);

                    if ((_targetRouteParametersModel.FromMeasure >= targetFrom && _targetRouteParametersModel.FromMeasure < targetTo) ||
                        (_targetRouteParametersModel.ToMeasure >= targetFrom && _targetRouteParametersModel.ToMeasure < targetTo))
                    {
                        bool hasCps = false;
                        foreach (var curCalibrationPoint in ext.GetCalibrationPointRepository().GetMultipleByRouteId(network.NetworkId, _targetRouteParametersModel.RouteId, null, applyTemporalViewDate: false))
                        {
                            // Calibration point measures are rounded to the display precision
                            // before the exact and tolerance comparisons with the target measures.
                            double roundedOverlapM = Math.Round(curCalibrationPoint.LRMMeasure.Value, network.MeasuresDisplayPrecision, MidpointRounding.AwayFromZero);

                            if (roundedOverlapM == _targetRouteParametersModel.FromMeasure || roundedOverlapM == _targetRouteParametersModel.ToMeasure ||
                                roundedOverlapM.IsWithinTolerance(_targetRouteParametersModel.FromMeasure, tolerance) ||
                                roundedOverlapM.IsWithinTolerance(_targetRouteParametersModel.ToMeasure, tolerance))
                            {
                                hasCps = true;
                                break;
                            }
                        }
                        if (!hasCps)
                        {
                            message = Resources.CreateNonMonotonicRouteYesNo;
                            if (MessageBox.Show(this, message, AdvancedLRS.UI.Properties.Resources.Question,
                                        MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                                return true;

                            return false;
                        }
                    }
                }
            }

            // When calibration points are transferred, each source point lying on the captured
            // piece but not at its ends is shifted by the same offset as the range. For example,
            // source From 3, point at 5 and target From 100 give 102. A point landing outside the
            // target range plus or minus the tolerance asks the user, and Yes returns true.
            if (cbxTransferCps.Checked)
            {
                foreach (var curCalibrationPoint in ext.GetCalibrationPointRepository().GetMultipleByRouteId(network.NetworkId, _sourceRouteParametersModel.RouteId, null, applyTemporalViewDate: false))
                {
                    var targetPoint = curCalibrationPoint.Shape as ESRI.ArcGIS.Geometry.IPoint;
                    if (targetPoint.TouchesPolyline(_targetRouteParametersModel.SourcePolyline, 0) && !targetPoint.TouchesPoint((_targetRouteParametersModel.SourcePolyline as ICurve).FromPoint) && !targetPoint.TouchesPoint((_targetRouteParametersModel.SourcePolyline as ICurve).ToPoint))
                    {
                        double m = _targetRouteParametersModel.FromMeasure + (curCalibrationPoint.LRMMeasure.Value - _sourceRouteParametersModel.FromMeasure);
                        if (m < _targetRouteParametersModel.FromMeasure - tolerance ||
                            m > _targetRouteParametersModel.ToMeasure + tolerance)
                        {
                            message = Resources.ReassignResultNonMonotonicRoute + Environment.NewLine +
                                      Resources.CreateNonMonotonicRouteYesNo;
                            if (MessageBox.Show(this, message, AdvancedLRS.UI.Properties.Resources.Question,
                                    MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                                return true;

                            return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Fills a new ActivityDataObject through the helper steps and the same-value and overlap
        /// checks. It returns false at the first failed step, leaving the object partly filled. The
        /// final result is that of the centerline lookup at the found X/Y.
        /// </summary>
        private bool ValidateAndPreprocessPerActivityTypeOnOk(out ActivityDataObject dataObject)
        {
            dataObject = new ActivityDataObject();
            var ext = _application.GetHighwaysToolsSharedExt() as HighwayDataManagementExtension;
            if (ext == null)
                return false;

            var network = ext.Network;
            var networkFeatureClass = ext.PersistedNetworkFeatureClass;
            var lrs = ext.Lrs;

            var sourceRouteId = _sourceRouteParametersModel.RouteId;

            if (!UserInputForActivityFormHelper.PreProcHelperGetXyAtMVals(dataObject, CorePublicConsts.ActivityNameReasignRoute, ext, networkFeatureClass, lrs, network, ext.RedlineSelected))
                return false;

            dataObject.RetireWhole = _sourceRouteParametersModel.IsUseWholeRoute;

            // Only NaN is rejected here. The formatted comparison below also rejects measures that
            // look equal at display precision, for example 1.0004 and 1.0001, which both show as
            // 1.000 at three digits.
            if (Double.IsNaN(_sourceRouteParametersModel.FromMeasure) || Double.IsNaN(_sourceRouteParametersModel.ToMeasure))
                return false;

            // don't allow from and to to be the same                    
            if (string.Compare(_sourceRouteParametersModel.FromMeasure.ToString(network.GetMeasureFormat()),
                    _sourceRouteParametersModel.ToMeasure.ToString(network.GetMeasureFormat())) == 0)
            {
                MsgHelper.ShowProblemMesssage(
                    Resources.ReassignFromToValuesCannotBeSame + Environment.NewLine +
                    string.Format(Resources.FromMEqualValue,
                        _sourceRouteParametersModel.FromMeasure.ToString(network.GetMeasureFormat())) +
                    Environment.NewLine +
                    string.Format(Resources.ToMEqualValue,
                        _sourceRouteParametersModel.ToMeasure.ToString(network.GetMeasureFormat())),
                    Resources.Reassign);
                return false;
            }

            // Overlapping calibration points are checked only when the target model does not
            // recalibrate downstream, using the reassign values stored on the redline.
            if (!_targetRouteParametersModel.IsRecalibrateRouteDownstream &&
                !new CpOverlapCheck(ext).CheckForOverlaps(
                    ext.RedlineSelected.ReassignToRouteId, ext.RedlineSelected.FromReassignMeasure,
                    ext.RedlineSelected.ToReassignMeasure))
                return false;
            return UserInputForActivityFormHelper.PreProcHelperFindCenterlinesAtXy(dataObject, ext);
        }

        /// <summary>
        /// True when the point at the redline's To measure on its route matches the start of the
        /// reassign-to route within the calibration-point XY tolerance. Returns false when that
        /// route has no shape.
        /// </summary>
        private bool IsPseudoExtend(ESRI.Solutions.RoadsAndHighways.Core.IHighwaysToolsShared ext)
        {
            var redline = ext.RedlineSelected;
            var networkFeatureClass = ext.PersistedNetworkFeatureClass;
            var network = ext.Network;
            var lrs = ext.Lrs;

            double tol = ext.GetCpXyTolerance();

            var targetCl = CoreRouteUtils.GetRoutePolyline(networkFeatureClass, ext.Lrs, network, redline.ReassignToRouteId,
                ext.TemporalDate);
            if (targetCl == null || targetCl.IsEmpty)
                return false;

            var pointAtMRedline = CpQueryHelper.GetPointAtM(lrs, networkFeatureClass, ext.Network, redline.RouteId,
                redline.ToMeasure, false, ext.TemporalDate);

            return pointAtMRedline.IsEqualByCoordinates(targetCl.FromPoint, tol);
        }

        /// <summary>
        /// Lists the endpoints of all target parts in order (from0, to0, from1, to1, and so on),
        /// each with its smaller distance to either source end, and picks the first closest. Index
        /// 0 means the source lies before the target and the last index means after it. Any other
        /// index means a middle gap. A picked part start (even index &gt; 0) takes the previous
        /// part's end as firstM. For example, with points F0, T0, F1, T1 and F1 closest, firstM is
        /// T0.M and the position is Middle.
        /// </summary>
        internal static void GetClosestPointInfo(ESRI.Solutions.RoadsAndHighways.Core.IHighwaysToolsShared ext, IPolyline sourceRoutePolyline, IPolyline targetRoutePolyline, out ExtendingAt extendingWithGapAt,
            out double gapLength, out double firstM)
        {
            extendingWithGapAt = ExtendingAt.Middle;
            gapLength = 0;
            firstM = double.NaN;

            // The first operator wraps the source FromPoint and the second the ToPoint. Because
            // the minimum of both distances is kept, the order does not change the result.
            IProximityOperator pointOperatorForSourceToPoint = ((IProximityOperator)sourceRoutePolyline.FromPoint);
            IProximityOperator pointOperatorForSourceFromPoint = ((IProximityOperator)sourceRoutePolyline.ToPoint);
            var targetCollection = targetRoutePolyline as IGeometryCollection;
            var targetListOfPoints = new List<IPoint>();
            var targetListOfDist = new List<double>();
            double minDist = double.MaxValue;
            int closestIndex = 0;
            IPoint rezultAtM = null;
            for (int f = 0; f < targetCollection.GeometryCount; f++) // check inclusion of overlapping (inclented) path
            {
                var curPath = targetCollection.Geometry[f] as IPath;
                targetListOfPoints.Add(curPath.FromPoint);
                targetListOfPoints.Add(curPath.ToPoint);

                double curDistFromSourceFromPt = pointOperatorForSourceFromPoint.ReturnDistance(curPath.FromPoint);
                double curDistFromSourceToPt = pointOperatorForSourceToPoint.ReturnDistance(curPath.FromPoint);
                targetListOfDist.Add(Math.Min(curDistFromSourceFromPt, curDistFromSourceToPt));

                curDistFromSourceFromPt = pointOperatorForSourceFromPoint.ReturnDistance(curPath.ToPoint);
                curDistFromSourceToPt = pointOperatorForSourceToPoint.ReturnDistance(curPath.ToPoint);
                targetListOfDist.Add(Math.Min(curDistFromSourceFromPt, curDistFromSourceToPt));
            }

            for (int f = 0; f < targetListOfPoints.Count; f++)
            {
                // A strict comparison keeps the earliest index on ties, so a tie at the first
                // point still gives AtBegin.
                if (targetListOfDist[f] < minDist)
                {
                    closestIndex = f;
                    minDist = targetListOfDist[closestIndex];
                    if (closestIndex > 0 && closestIndex % 2 == 0)
                    {
                        rezultAtM = targetListOfPoints[closestIndex - 1];
                        firstM = targetListOfPoints[closestIndex - 1].M;
                    }
                    else
                    {
                        rezultAtM = targetListOfPoints[closestIndex];
                        firstM = rezultAtM.M;
                    }
                }
            }
            var networkFeatureClass = ext.PersistedNetworkFeatureClass;
            var network = ext.Network;
            // Euclidean calibration measures the gap from the source end to the picked point when
            // it is the target start, otherwise from the source start, and converts it to network
            // units. The other calibration types use the network's fixed gap offset.
            if (network.GapCalibration == GapCalibrationType.EuclideanDistance)
            {
                if (closestIndex == 0)
                    gapLength = sourceRoutePolyline.ToPoint.GetEuclideanDistance(rezultAtM);
                else
                    gapLength = sourceRoutePolyline.FromPoint.GetEuclideanDistance(rezultAtM);
                gapLength = GeometryHelper.TranslateValueToNetworkUnits(network, networkFeatureClass, gapLength);
            }
            else
            {
                gapLength = network.GapCalibrationOffset;
            }

            if (closestIndex == 0)
            {
                extendingWithGapAt = ExtendingAt.AtBegin;
                return;
            }

            if (closestIndex == targetListOfPoints.Count - 1)
                extendingWithGapAt = ExtendingAt.AtEnd;
        }

        #endregion

        /// <summary>
        /// Tells the extension an activity form is open. The null-conditional call skips this when
        /// the extension is of another type.
        /// </summary>
        private void ReassignRouteForm_Load(object sender, EventArgs e)
        {
            var ext = _application.GetHighwaysToolsSharedExt() as HighwayDataManagementExtension;

            ext?.ActivityFormShow(true);
        }

        /// <summary>
        /// Tells the extension the activity form is gone and gives keyboard focus back to the host
        /// application's main window.
        /// </summary>
        private void ReassignRouteForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            var ext = _application.GetHighwaysToolsSharedExt() as HighwayDataManagementExtension;
            ext?.ActivityFormShow(false);

            SafeNativeMethods.SetFocus(new System.IntPtr(_application.hWnd));
        }

        /// <summary>
        /// Designer setup. The models, null controllers and null applications assigned here are
        /// placeholders that the constructor replaces. The layout table stacks the source group,
        /// target group, transfer checkbox, event-behaviors checkbox and buttons in rows 0 to 4,
        /// and the transfer checkbox starts checked.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ReassignRouteForm));
            RouteParametersModel targetDesignModel = new RouteParametersModel();
            RouteParametersModel sourceDesignModel = new RouteParametersModel();
            this.gbxReassignRouteParameters = new GroupBox();
            this.targetRouteParametersControl = new RouteParametersControl();
            this.gbxSourceRouteParameters = new GroupBox();
            this.sourceRouteParametersControl = new RouteParametersControl();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.statusStripStatus = new StatusStrip();
            this.toolStripStatusLabel1 = new ToolStripStatusLabel();
            this.cbxDoNotApplyEventBehaviors = new CheckBox();
            this.cbxTransferCps = new CheckBox();
            this.flowLayoutPanel1 = new FlowLayoutPanel();
            this.tableLayoutPanel2 = new TableLayoutPanel();
            this.gbxReassignRouteParameters.SuspendLayout();
            this.gbxSourceRouteParameters.SuspendLayout();
            this.statusStripStatus.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbxReassignRouteParameters
            // 
            resources.ApplyResources(this.gbxReassignRouteParameters, "gbxReassignRouteParameters");
            this.gbxReassignRouteParameters.Controls.Add(this.targetRouteParametersControl);
            this.gbxReassignRouteParameters.ForeColor = System.Drawing.Color.Blue;
            this.gbxReassignRouteParameters.Name = "gbxReassignRouteParameters";
            this.gbxReassignRouteParameters.TabStop = false;
            // 
            // targetRouteParametersControl
            // 
            this.targetRouteParametersControl.ActivityType = ActivityTypes.ReassignRoute;
            this.targetRouteParametersControl.Application = null;
            resources.ApplyResources(this.targetRouteParametersControl, "targetRouteParametersControl");
            this.targetRouteParametersControl.Controller = null;
            this.targetRouteParametersControl.DateError = "Not a valid date.";
            this.targetRouteParametersControl.EffectiveDatePanelVisible = false;
            this.targetRouteParametersControl.FromMeasureError = null;
            this.targetRouteParametersControl.FromMeasureGraphicId = "50E641E2-E8CF-4DCE-868A-D05BCFC22FDF";
            this.targetRouteParametersControl.IsDisplayMeasureGraphics = true;
            this.targetRouteParametersControl.LockedRoutes = null;
            targetDesignModel.EffectiveDate = null;
            targetDesignModel.FromMeasure = double.NaN;
            targetDesignModel.IsRecalibrateRouteDownstream = true;
            targetDesignModel.IsUseWholeRoute = false;
            targetDesignModel.PrecisionDigits = 15;
            targetDesignModel.RouteId = null;
            targetDesignModel.SourcePolyline = null;
            targetDesignModel.ToMeasure = double.NaN;
            this.targetRouteParametersControl.Model = targetDesignModel;
            this.targetRouteParametersControl.Name = "targetRouteParametersControl";
            this.targetRouteParametersControl.NoSelectedGeometryError = Resources.NoCenterlinesSelected;
            this.targetRouteParametersControl.RouteIdError = null;
            this.targetRouteParametersControl.ToMeasureError = null;
            this.targetRouteParametersControl.ToMeasureGraphicId = "34DCC1F5-9DBE-4CC9-9C60-28ECEDBF6532";
            this.targetRouteParametersControl.TreatMissingMeasureGraphicsAsError = false;
            this.targetRouteParametersControl.UseWholeRouteVisible = false;
            // 
            // gbxSourceRouteParameters
            // 
            resources.ApplyResources(this.gbxSourceRouteParameters, "gbxSourceRouteParameters");
            this.gbxSourceRouteParameters.Controls.Add(this.sourceRouteParametersControl);
            this.gbxSourceRouteParameters.ForeColor = System.Drawing.Color.Blue;
            this.gbxSourceRouteParameters.Name = "gbxSourceRouteParameters";
            this.gbxSourceRouteParameters.TabStop = false;
            // 
            // sourceRouteParametersControl
            // 
            this.sourceRouteParametersControl.ActivityType = ActivityTypes.RetireRoute;
            this.sourceRouteParametersControl.Application = null;
            resources.ApplyResources(this.sourceRouteParametersControl, "sourceRouteParametersControl");
            this.sourceRouteParametersControl.CalculateFromMVisible = false;
            this.sourceRouteParametersControl.CalculateToMVisible = false;
            this.sourceRouteParametersControl.Controller = null;
            this.sourceRouteParametersControl.DateError = "Not a valid date.";
            this.sourceRouteParametersControl.FromMeasureError = null;
            this.sourceRouteParametersControl.FromMeasureGraphicId = "50E641E2-E8CF-4DCE-868A-D05BCFC22FDF";
            this.sourceRouteParametersControl.IsDisplayMeasureGraphics = true;
            this.sourceRouteParametersControl.LockedRoutes = null;
            sourceDesignModel.EffectiveDate = null;
            sourceDesignModel.FromMeasure = double.NaN;
            sourceDesignModel.IsRecalibrateRouteDownstream = true;
            sourceDesignModel.IsUseWholeRoute = false;
            sourceDesignModel.PrecisionDigits = 15;
            sourceDesignModel.RouteId = null;
            sourceDesignModel.SourcePolyline = null;
            sourceDesignModel.ToMeasure = double.NaN;
            this.sourceRouteParametersControl.Model = sourceDesignModel;
            this.sourceRouteParametersControl.Name = "sourceRouteParametersControl";
            this.sourceRouteParametersControl.NoSelectedGeometryError = Resources.NoCenterlinesSelected;
            this.sourceRouteParametersControl.RouteIdError = null;
            this.sourceRouteParametersControl.ToMeasureError = null;
            this.sourceRouteParametersControl.ToMeasureGraphicId = "34DCC1F5-9DBE-4CC9-9C60-28ECEDBF6532";
            this.sourceRouteParametersControl.TreatMissingMeasureGraphicsAsError = false;
            // 
            // btnOK
            // 
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.Name = "btnOK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            // 
            // statusStripStatus
            // 
            this.statusStripStatus.Items.AddRange(new ToolStripItem[] { this.toolStripStatusLabel1 });
            resources.ApplyResources(this.statusStripStatus, "statusStripStatus");
            this.statusStripStatus.Name = "statusStripStatus";
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            resources.ApplyResources(this.toolStripStatusLabel1, "toolStripStatusLabel1");
            this.toolStripStatusLabel1.Spring = true;
            // 
            // cbxDoNotApplyEventBehaviors
            // 
            resources.ApplyResources(this.cbxDoNotApplyEventBehaviors, "cbxDoNotApplyEventBehaviors");
            this.cbxDoNotApplyEventBehaviors.Name = "cbxDoNotApplyEventBehaviors";
            this.cbxDoNotApplyEventBehaviors.UseVisualStyleBackColor = true;
            // 
            // cbxTransferCps
            // 
            resources.ApplyResources(this.cbxTransferCps, "cbxTransferCps");
            this.cbxTransferCps.Checked = true;
            this.cbxTransferCps.CheckState = CheckState.Checked;
            this.cbxTransferCps.Name = "cbxTransferCps";
            this.cbxTransferCps.UseVisualStyleBackColor = true;
            // 
            // flowLayoutPanel1
            // 
            resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
            this.flowLayoutPanel1.Controls.Add(this.btnCancel);
            this.flowLayoutPanel1.Controls.Add(this.btnOK);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            // 
            // tableLayoutPanel2
            // 
            resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
            this.tableLayoutPanel2.Controls.Add(this.cbxDoNotApplyEventBehaviors, 0, 3);
            this.tableLayoutPanel2.Controls.Add(this.flowLayoutPanel1, 0, 4);
            this.tableLayoutPanel2.Controls.Add(this.cbxTransferCps, 0, 2);
            this.tableLayoutPanel2.Controls.Add(this.gbxSourceRouteParameters, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.gbxReassignRouteParameters, 0, 1);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            // 
            // ReassignRouteForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel2);
            this.Controls.Add(this.statusStripStatus);
            this.FormBorderStyle = FormBorderStyle.SizableToolWindow;
            this.Name = "ReassignRouteForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.FormClosed += new FormClosedEventHandler(this.ReassignRouteForm_FormClosed);
            this.Load += new EventHandler(this.ReassignRouteForm_Load);
            this.gbxReassignRouteParameters.ResumeLayout(false);
            this.gbxReassignRouteParameters.PerformLayout();
            this.gbxSourceRouteParameters.ResumeLayout(false);
            this.gbxSourceRouteParameters.PerformLayout();
            this.statusStripStatus.ResumeLayout(false);
            this.statusStripStatus.PerformLayout();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
