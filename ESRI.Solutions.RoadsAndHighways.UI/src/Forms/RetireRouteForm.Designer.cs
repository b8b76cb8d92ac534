using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.UI;
using ESRI.Solutions.RoadsAndHighways.Core.Classes;
using ESRI.Solutions.RoadsAndHighways.Core.Helpers;
using ESRI.Solutions.RoadsAndHighways.UI.HelperClasses;
using ESRI.Solutions.LocationReferencing.Core;
using System;
using System.Collections.Generic;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Geometry;
using System.Windows.Forms;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.RoadsAndHighways.Core;
using ESRI.Solutions.RoadsAndHighways.UI.ExtensionMethods;
using ESRI.Solutions.RoadsAndHighways.UI.Extension;
using ESRI.Solutions.RoadsAndHighways.UI.Utils;
using SafeNativeMethods = ESRI.Solutions.RoadsAndHighways.UI.HelperClasses.SafeNativeMethods;

namespace ESRI.Solutions.RoadsAndHighways.UI.Forms
{
  public partial class RetireRouteForm : Form, IRouteEditForm
  {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      if (_routeParametersModel != null)
      {
        _routeParametersModel.PropertyChanged -= RouteParametersModel_PropertyChanged;
        _routeParametersModel = null;
      }

      if (routeParametersControl != null)
      {
        routeParametersControl.ValidationChangedEvent -= RouteParametersControl_ValidationChangedEvent;
      }

      ManageEventListeners(false);

      if (disposing && (components != null))
      {
        components.Dispose();
      }

      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RetireRouteForm));
      RouteParametersModel model = new RouteParametersModel();
      this.statusStripStatus = new System.Windows.Forms.StatusStrip();
      this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
      this.btnOK = new System.Windows.Forms.Button();
      this.btnCancel = new System.Windows.Forms.Button();
      this.cbxDoNotApplyEventBehaviors = new System.Windows.Forms.CheckBox();
      this.toolTip = new System.Windows.Forms.ToolTip(this.components);
      this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
      this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
      this.routeParametersControl = new ESRI.Solutions.RoadsAndHighways.UI.Forms.RouteParametersControl();
      this.statusStripStatus.SuspendLayout();
      this.flowLayoutPanel1.SuspendLayout();
      this.tableLayoutPanel2.SuspendLayout();
      this.SuspendLayout();
      // 
      // statusStripStatus
      // 
      this.statusStripStatus.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel1});
      resources.ApplyResources(this.statusStripStatus, "statusStripStatus");
      this.statusStripStatus.Name = "statusStripStatus";
      // 
      // toolStripStatusLabel1
      // 
      this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
      resources.ApplyResources(this.toolStripStatusLabel1, "toolStripStatusLabel1");
      // 
      // btnOK
      // 
      resources.ApplyResources(this.btnOK, "btnOK");
      this.btnOK.Name = "btnOK";
      this.btnOK.UseVisualStyleBackColor = true;
      this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
      // 
      // btnCancel
      // 
      resources.ApplyResources(this.btnCancel, "btnCancel");
      this.btnCancel.DialogResult = DialogResult.Cancel;
      this.btnCancel.Name = "btnCancel";
      this.btnCancel.UseVisualStyleBackColor = true;
      this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
      // 
      // cbxDoNotApplyEventBehaviors
      // 
      resources.ApplyResources(this.cbxDoNotApplyEventBehaviors, "cbxDoNotApplyEventBehaviors");
      this.cbxDoNotApplyEventBehaviors.Name = "cbxDoNotApplyEventBehaviors";
      this.cbxDoNotApplyEventBehaviors.UseVisualStyleBackColor = true;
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
      this.tableLayoutPanel2.Controls.Add(this.cbxDoNotApplyEventBehaviors, 0, 1);
      this.tableLayoutPanel2.Controls.Add(this.flowLayoutPanel1, 0, 2);
      this.tableLayoutPanel2.Controls.Add(this.routeParametersControl, 0, 0);
      this.tableLayoutPanel2.Name = "tableLayoutPanel2";
      // 
      // routeParametersControl
      // 
      this.routeParametersControl.ActivityType = ESRI.Solutions.AdvancedLRS.Core.ActivityTypes.RetireRoute;
      resources.ApplyResources(this.routeParametersControl, "routeParametersControl");
      this.routeParametersControl.Application = null;
      this.routeParametersControl.CalculateFromMVisible = false;
      this.routeParametersControl.CalculateToMVisible = false;
      this.routeParametersControl.Controller = null;
      this.routeParametersControl.DateError = "Not a valid date.";
      this.routeParametersControl.FromMeasureError = null;
      this.routeParametersControl.FromMeasureGraphicId = "50E641E2-E8CF-4DCE-868A-D05BCFC22FDF";
      this.routeParametersControl.IsDisplayMeasureGraphics = true;
      this.routeParametersControl.LockedRoutes = null;
      model.EffectiveDate = null;
      model.FromMeasure = double.NaN;
      model.IsRecalibrateRouteDownstream = true;
      model.IsUseWholeRoute = false;
      model.PrecisionDigits = 15;
      model.RouteId = null;
      model.SourcePolyline = null;
      model.ToMeasure = double.NaN;
      this.routeParametersControl.Model = model;
      this.routeParametersControl.Name = "routeParametersControl";
      this.routeParametersControl.NoSelectedGeometryError = ESRI.Solutions.RoadsAndHighways.UI.Properties.Resources.NoCenterlinesSelected;
      this.routeParametersControl.RouteIdError = null;
      this.routeParametersControl.RouteStartEndVisible = true;
      this.routeParametersControl.ToMeasureError = null;
      this.routeParametersControl.ToMeasureGraphicId = "34DCC1F5-9DBE-4CC9-9C60-28ECEDBF6532";
      this.routeParametersControl.TreatMissingMeasureGraphicsAsError = false;
      this.routeParametersControl.Load += new System.EventHandler(this.RouteParametersControl_Load);
      // 
      // RetireRouteForm
      // 
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.btnCancel;
      this.Controls.Add(this.tableLayoutPanel2);
      this.Controls.Add(this.statusStripStatus);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
      this.Name = "RetireRouteForm";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.RetireRouteForm_FormClosed);
      this.Load += new System.EventHandler(this.RetireRouteForm_Load);
      this.statusStripStatus.ResumeLayout(false);
      this.statusStripStatus.PerformLayout();
      this.flowLayoutPanel1.ResumeLayout(false);
      this.flowLayoutPanel1.PerformLayout();
      this.tableLayoutPanel2.ResumeLayout(false);
      this.tableLayoutPanel2.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    #endregion

    private readonly HashSet<string> _lockedRoutes = new HashSet<string>();

    private readonly IApplication _application;
    private RouteParametersModel _routeParametersModel;
    private readonly RouteParametersController _routeParametersController;

    private RouteParametersControl routeParametersControl;
    private StatusStrip statusStripStatus;
    private ToolStripStatusLabel toolStripStatusLabel1;
    private Button btnOK;
    private Button btnCancel;
    private CheckBox cbxDoNotApplyEventBehaviors;
    private ToolTip toolTip;
    private FlowLayoutPanel flowLayoutPanel1;
    private TableLayoutPanel tableLayoutPanel2;

    public ActivityDataObject EditActivityData { get; set; }

    public RetireRouteForm(IApplication application)
    {
      InitializeComponent();

      ESRI.Solutions.AdvancedLRS.UI.Utils.GlobalizationHelper.SetRightToLeft(this);
      routeParametersControl.EffectiveDateLabel = Properties.Resources.RetireDateLabel;

      DialogResult = DialogResult.Cancel;

      _application = application;

      // initialize the underlying model
      _routeParametersModel = new RouteParametersModel();
      _routeParametersModel.PrecisionDigits = _application.GetHighwaysToolsSharedExt().Network.MeasuresDisplayPrecision;
      _routeParametersController = new RouteParametersController(_routeParametersModel, _application);

      routeParametersControl.LockedRoutes = _lockedRoutes;
      routeParametersControl.Model = _routeParametersModel;
      routeParametersControl.Controller = _routeParametersController;
      routeParametersControl.Application = _application;

      routeParametersControl.ClearModelAndUI();

      string errorMessage;
      _routeParametersController.DrawFromMeasureGraphic(routeParametersControl.FromMeasureGraphicColor, routeParametersControl.FromMeasureGraphicId, out errorMessage);
      _routeParametersController.DrawToMeasureGraphic(routeParametersControl.ToMeasureGraphicColor, routeParametersControl.ToMeasureGraphicId, out errorMessage);

      routeParametersControl.ValidationChangedEvent += RouteParametersControl_ValidationChangedEvent;
      _routeParametersModel.PropertyChanged += RouteParametersModel_PropertyChanged;

      ManageEventListeners(true);

      // set the enabled state of the controls
      SetControlsEnabled(_lockedRoutes.Count == 1);

      toolStripStatusLabel1.Text = "";
      routeParametersControl.DateError = "";
    }

    private void RouteParametersControl_ValidationChangedEvent(object sender, EventArgs e)
    {
      // display the selection error 
      string error = routeParametersControl.ValidationError;
      toolStripStatusLabel1.Text = error;

      // set the enabled state to the controls
      if (string.IsNullOrEmpty(error) && !string.IsNullOrEmpty(_routeParametersModel.RouteId))
        SetControlsEnabled(true);
      else
        SetControlsEnabled(false);
    }

    /// <summary>
    /// Handles the event to lock/unlock the route's start and end thus toggling the UI elements.
    /// Locking the route also enable the operation button.
    /// </summary>
    private void RouteParametersControl_RouteLockChangedEvent(object sender, RouteParametersControl.RouteLockChangedEventArgs e)
    {
      SetControlsEnabled(e.RouteLocked);
    }

    private void RouteParametersModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      var highwayDataExtension = _application.GetHighwaysToolsSharedExt() as HighwayDataManagementExtension;

      var network = highwayDataExtension.Network;
      var persistedFeatureClass = highwayDataExtension.PersistedNetworkFeatureClass;
      var lrs = highwayDataExtension.Lrs;

      switch (e.PropertyName)
      {
        case "EffectiveDate":
          {
            SetControlsEnabled(false);

            if (highwayDataExtension.RedlineSelected != null)
              highwayDataExtension.RedlineSelected.EffectiveDate = null;

            // remove measure graphics from the map
            ESRI.Solutions.AdvancedLRS.UI.ExtensionMethods.ApplicationExtensionMethods.GetMap(_application).RemoveGraphics(new List<string> { "50E641E2-E8CF-4DCE-868A-D05BCFC22FDF", "34DCC1F5-9DBE-4CC9-9C60-28ECEDBF6532", "270CCF7B-8F38-4DD2-9C5B-C20A9371094E", "EAC2B4DC-F746-4494-BBB3-A8CE1DF12C39", "02DF58EF-90EF-4AEE-80A9-DF6912FC1081" });

            if (_routeParametersModel.EffectiveDate == null)
            {
              toolStripStatusLabel1.Text = ESRI.Solutions.AdvancedLRS.UI.Properties.Resources.InvalidDate;
              return;
            }

            SetControlsEnabled(true);

            if (highwayDataExtension.RedlineSelected != null)
              highwayDataExtension.RedlineSelected.EffectiveDate = _routeParametersModel.EffectiveDate;

            if (network.Name != null)
              highwayDataExtension.PersistedNetworkFeatureClass = ESRI.Solutions.AdvancedLRS.Core.Utils.DynamicFeatureClass.GetNetworkFeatureClass(lrs,
                                                                                                                                                   network,
                                                                                                                                                   null);

            toolStripStatusLabel1.Text = "";

            if (ValidateInputRouteId())
              GetMBasedOnIntersection();
          }

          break;
        case "FromMeasure":
        case "IsRecalibrateRouteDownstream":
          break;
        case "IsUseWholeRoute":
          if (!string.IsNullOrWhiteSpace(_routeParametersModel.RouteId))
          {
            double measureStart;
            double measureEnd;

            CoreRouteUtils.GetRouteStartEndMeasures(persistedFeatureClass, highwayDataExtension.Lrs, network, _routeParametersModel.RouteId, highwayDataExtension.TemporalDate, out measureStart, out measureEnd);

            _routeParametersModel.FromMeasure = measureStart;
            _routeParametersModel.ToMeasure = measureEnd;
          }

          break;
        case "RouteId":
          break;
        case "ToMeasure":
          break;
      }
    }

    private void RouteParametersControl_Load(object sender, EventArgs e)
    {
    }

    private void RetireRouteForm_Load(object sender, EventArgs e)
    {
      var highwaysTools = _application.GetHighwaysToolsSharedExt() as HighwayDataManagementExtension;

      // fire the activity form show/hide event to show/hide relevant graphics
      if (highwaysTools != null) highwaysTools.ActivityFormShow(true);
    }

    private void RetireRouteForm_FormClosed(object sender, FormClosedEventArgs e)
    {
      var highwaysTools = _application.GetHighwaysToolsSharedExt() as HighwayDataManagementExtension;

      // fire the activity form show/hide event to show/hide relevant graphics
      if (highwaysTools != null) highwaysTools.ActivityFormShow(false);

      if (_routeParametersModel != null)
      {
        _routeParametersModel.PropertyChanged -= RouteParametersModel_PropertyChanged;
        _routeParametersModel = null;
      }

      if (routeParametersControl != null)
      {
        routeParametersControl.ValidationChangedEvent -= RouteParametersControl_ValidationChangedEvent;
      }

      ManageEventListeners(false);

      SafeNativeMethods.SetFocus(new IntPtr(_application.hWnd));
    }

    private void btnOK_Click(object sender, EventArgs e)
    {
      if (!InputValidationOnOk())
      {
        return;
      }

      var highwaysToolsSharedExtension = _application.GetHighwaysToolsSharedExt() as HighwayDataManagementExtension;

      if (highwaysToolsSharedExtension == null)
      {
        return;
      }

      var network = highwaysToolsSharedExtension.Network;
      var persistedFeatureClass = highwaysToolsSharedExtension.PersistedNetworkFeatureClass;
      var lrs = highwaysToolsSharedExtension.Lrs;

      if (!UserInputForActivityFormHelper.UserHasRouteLock(this, lrs, network, _routeParametersModel.RouteId))
      {
        btnCancel_Click(sender, null);
        return;
      }

      UserInputForActivityFormHelper.SaveInputValuesInTheRedline(_application, _routeParametersModel, null, routeParametersControl.RouteIdValues, ActivityTypes.RetireRoute);

      ActivityDataObject dataObject;
      if (!ValidateAndPreprocessPerActivityTypeOnOk(out dataObject)) return;

      dataObject.IsUseWholeRoute = _routeParametersModel.IsUseWholeRoute;
      dataObject.OrigFromPnt = CpQueryHelper.GetPointAtM(lrs,
                                                         persistedFeatureClass,
                                                         network,
                                                         _routeParametersModel.RouteId,
                                                         _routeParametersModel.LowerMeasure,
                                                         false,
                                                         highwaysToolsSharedExtension.TemporalDate);
      dataObject.OrigToPnt = CpQueryHelper.GetPointAtM(lrs,
                                                       persistedFeatureClass,
                                                       network,
                                                       _routeParametersModel.RouteId,
                                                       _routeParametersModel.HigherMeasure,
                                                       true,
                                                       highwaysToolsSharedExtension.TemporalDate);

      if (CpQueryHelper.FlipGapEndpoints(highwaysToolsSharedExtension, dataObject.OrigFromPnt, dataObject.OrigToPnt))
      {
        var tmp = dataObject.OrigToPnt;
        dataObject.OrigToPnt = dataObject.OrigFromPnt;
        dataObject.OrigFromPnt = tmp;
      }

      dataObject.FirstSgIntersectsRoute = false;
      dataObject.LastSgIntersectsRoute = false;

      dataObject.FirstSgIntersectsRoutePnt = null;
      dataObject.LastSgIntersectsRoutePnt = null;

      // calculate the route start and end values once more
      double firstM;
      double lastM;
      CoreRouteUtils.GetRouteStartEndMeasures(persistedFeatureClass, highwaysToolsSharedExtension.Lrs, network, _routeParametersModel.RouteId, highwaysToolsSharedExtension.TemporalDate, out firstM, out lastM);
      highwaysToolsSharedExtension.FirstM = firstM;
      highwaysToolsSharedExtension.LastM = lastM;

      // check if it is retiring the whole entire route
      if (!dataObject.RetireWhole)
      {
        var tolerance = highwaysToolsSharedExtension.GetCalPntMTolerance();
        if ((Math.Abs(_routeParametersModel.LowerMeasure - firstM) < tolerance) && Math.Abs(_routeParametersModel.HigherMeasure - lastM) < tolerance)
        {
          dataObject.RetireWhole = true;
        }
      }

      dataObject.DoNotApplyEventBehaviors = cbxDoNotApplyEventBehaviors.Checked;

      // keep the form activity data object
      EditActivityData = dataObject;

      DialogResult = DialogResult.OK;

      Close();
    }

    private void btnCancel_Click(object sender, EventArgs e)
    {
      Close();
    }

    private void CenterlineSelectionChanged(object sender, CenterlineSelectionChangedEventArgs e)
    {
      toolStripStatusLabel1.Text = "";
    }

    private void OnStopEditing(bool save)
    {
      Close();
    }

    private void OnStartEditing()
    {
      btnOK.Enabled = true;
    }

    /// <summary>
    /// Attaches (true) or detaches (false) the handlers of the editor's start and stop editing,
    /// of the extension's centerline selection change and of the control's route lock change.
    /// Detaching twice does no harm.
    /// </summary>
    private void ManageEventListeners(bool attach)
    {
      var editEvents = ESRI.Solutions.AdvancedLRS.UI.ExtensionMethods.ApplicationExtensionMethods.GetEditor(_application) as ESRI.ArcGIS.Editor.IEditEvents_Event;
      var ext = _application.GetHighwaysToolsSharedExt() as HighwayDataManagementExtension;
      if (attach)
      {
        if (editEvents != null)
        {
          editEvents.OnStartEditing += OnStartEditing;
          editEvents.OnStopEditing += OnStopEditing;
        }
        if (ext != null)
          ext.CenterlineSelectionChanged += CenterlineSelectionChanged;
        routeParametersControl.RouteLockChangedEvent += RouteParametersControl_RouteLockChangedEvent;
      }
      else
      {
        if (editEvents != null)
        {
          editEvents.OnStartEditing -= OnStartEditing;
          editEvents.OnStopEditing -= OnStopEditing;
        }
        if (ext != null)
          ext.CenterlineSelectionChanged -= CenterlineSelectionChanged;
        if (routeParametersControl != null)
          routeParametersControl.RouteLockChangedEvent -= RouteParametersControl_RouteLockChangedEvent;
      }
    }

    private bool ValidateInputRouteId()
    {
      string errorMessage;
      return RouteUtils.ValidateInputRouteId(_application.GetHighwaysToolsSharedExt() as HighwayDataManagementExtension, _routeParametersModel.RouteId, out errorMessage);
    }

    private void GetMBasedOnIntersection()
    {

    }

    /// <summary>
    /// This method will set the enabled state of the controls contained in this form
    /// </summary>
    /// <param name="value">true to enable the control, otherwise false</param>
    private void SetControlsEnabled(bool value)
    {
      // enable based on selection
      value = value && _lockedRoutes.Contains(_routeParametersModel.RouteId);

      // set the enabled state of the route start/end fields
      routeParametersControl.RouteStartEndEnabled = value;

      // set the enabled state to the operation button
      btnOK.Enabled = value;

      // set the enabled state to the event behavior checkbox
      cbxDoNotApplyEventBehaviors.Enabled = value;
    }

    /// <summary>
    /// Performs any activity data validations.
    /// Pre-processes the activity data load.
    /// </summary>
    /// <param name="dataObject">Activity data object with activity specific attributes.</param>
    /// <returns>True if everything is valid and data pre-processed.
    /// False in case of any data validation error or preprocessing failures.</returns>
    private bool ValidateAndPreprocessPerActivityTypeOnOk(out ActivityDataObject dataObject)
    {
      dataObject = new ActivityDataObject();

      dataObject.RetireWhole = _routeParametersModel.IsUseWholeRoute;

      var highwaysToolsSharedExtension = _application.GetHighwaysToolsSharedExt() as HighwayDataManagementExtension;

      if (highwaysToolsSharedExtension == null) return false;

      var network = highwaysToolsSharedExtension.Network;
      var persistedFeatureClass = highwaysToolsSharedExtension.PersistedNetworkFeatureClass;
      var lrs = highwaysToolsSharedExtension.Lrs;

      string actiivtyName = CorePublicConsts.ActivityNameRetireRoute;

      // if the user indicated to retire the whole route thant we are done
      if (dataObject.RetireWhole && _routeParametersModel.FromMeasure.IsNaNOrInfinity()
          && _routeParametersModel.ToMeasure.IsNaNOrInfinity())
        return true;

      if (!UserInputForActivityFormHelper.PreProcHelperGetXyAtMVals(dataObject,
                                                                    actiivtyName,
                                                                    highwaysToolsSharedExtension,
                                                                    persistedFeatureClass,
                                                                    lrs,
                                                                    network,
                                                                    highwaysToolsSharedExtension.RedlineSelected))
        return false;

      // verify that overlaps are subject to retirement
      if (!UserInputForActivityFormHelper.GetOverlapsForRetire(this, highwaysToolsSharedExtension, _application, dataObject)) return false;

      // Find Centerlines At the line start and the ends

      return UserInputForActivityFormHelper.PreProcHelperFindCenterlinesAtXy(dataObject, highwaysToolsSharedExtension);
    }

    /// <summary>
    /// Performs final input validations prior to activity data collection.
    /// </summary>
    /// <returns>True if all input controls pass validation. False in case of any error.</returns>
    private bool InputValidationOnOk()
    {
      var highwaysToolsSharedExtension = _application.GetHighwaysToolsSharedExt() as HighwayDataManagementExtension;
      if (highwaysToolsSharedExtension.PersistedNetworkFeatureClass == null || highwaysToolsSharedExtension.Network == null)
      {
        toolStripStatusLabel1.Text = Properties.Resources.NoNetworkSelected;
        return false;
      }

      string errorMessage;
      if (!RouteUtils.ValidateInputRouteId(highwaysToolsSharedExtension, _routeParametersModel.RouteId, out errorMessage))
      {
        toolStripStatusLabel1.Text = errorMessage;
        return false;
      }

      RouteParametersController.RouteParametersModelErrors retVal = _routeParametersController.ValidateModel();
      if (retVal != RouteParametersController.RouteParametersModelErrors.NoError)
      {
        toolStripStatusLabel1.Text = RouteParametersController.GetErrorMessage(retVal);
        return false;
      }

      if (!_routeParametersModel.IsUseWholeRoute && _routeParametersModel.FromMeasure == _routeParametersModel.ToMeasure)
      {
        toolStripStatusLabel1.Text = Properties.Resources.FromEqualToMeasure;
        routeParametersControl.FromMeasureError = toolStripStatusLabel1.Text;
        return false;
      }

      if (!string.IsNullOrEmpty(routeParametersControl.ValidationError))
      {
        return false;
      }

      if (RouteUtils.IsNonMonotonic(highwaysToolsSharedExtension,
                                    _routeParametersModel.RouteId,
                                    _routeParametersModel.LowerMeasure,
                                    _routeParametersModel.HigherMeasure,
                                    _routeParametersModel.IsRecalibrateRouteDownstream))
      {
        if (MessageBox.Show(this, Properties.Resources.RetirementResultsInNonMonotonicRouteProceedYesNo, ESRI.Solutions.AdvancedLRS.UI.Properties.Resources.Question, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.No)
        {
          return false;
        }
      }

      // check for gaps, we are trying to detect the scenario where we retire the middle of the route and therefore creating a gap in the result
      if (highwaysToolsSharedExtension.WarnAboutGaps && !_routeParametersModel.IsUseWholeRoute)
      {
        #region DetectGaps
        var peviousgeometry = IntersectionUtils.GetRoutePolyline(highwaysToolsSharedExtension, _routeParametersModel.RouteId, _routeParametersModel.EffectiveDate);
        var retiredgeometry = peviousgeometry.GetSubcurveBetweenMs(_routeParametersModel.FromMeasure, _routeParametersModel.ToMeasure);

        if (retiredgeometry == null)
          retiredgeometry = peviousgeometry;

        if (retiredgeometry.FromPoint.M != peviousgeometry.FromPoint.M && retiredgeometry.ToPoint.M != peviousgeometry.ToPoint.M)
        {
          var paths = new List<IPolyline>();
          var gcontainer = (IGeometryCollection)peviousgeometry;
          var pathcnt = gcontainer.GeometryCount;
          for (var index = 0; index < pathcnt; index++)
          {
            var geometry = gcontainer.Geometry[index] as IPath;
            var polyline = new PolylineClass();
            polyline.SpatialReference = peviousgeometry.SpatialReference;
            var sc = geometry as ISegmentCollection;
            ((ISegmentCollection)polyline).AddSegmentCollection(sc);
            paths.Add(polyline);
          }

          var checker = new RouteGeometryCheckerClass();
          var previousgroups = checker.CountConnectedGroups(paths.ToArray());
          var incount = ((IGeometryCollection)retiredgeometry).GeometryCount;
          var difgeometry = ((ITopologicalOperator)peviousgeometry).Difference(retiredgeometry);
          var ingeometries = ((IGeometryCollection)peviousgeometry).GeometryCount;

          var geometries = new List<IPolyline>();
          geometries.Add(difgeometry as IPolyline);

          var isgap = checker.HasGaps(geometries.ToArray());
          var resultgroups = checker.CountConnectedGroups(geometries.ToArray());

          if (isgap && (resultgroups > previousgroups))
          {
            errorMessage = string.Format(Properties.Resources.GapsPrompt);

            if (MessageBox.Show(this, errorMessage, highwaysToolsSharedExtension.ActivityValue, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.No)
            {
              return false;
            }
          }
        }
        #endregion
      }

      // is retire result in a branched route
      IPolyline polyline1;
      IPolyline polyline2;
      bool trueOrientation;
      var oldPolyline = IntersectionUtils.GetRoutePolyline(highwaysToolsSharedExtension, _routeParametersModel.RouteId, highwaysToolsSharedExtension.TemporalDate);

      if (LollipopUtils.IsLollipop(oldPolyline, out polyline1, out polyline2, out trueOrientation))
      {
        var retainedPolyline = trueOrientation ? polyline2 : polyline1;
        var tolerance = highwaysToolsSharedExtension.GetCalPntMTolerance();
        var retainedToM = Math.Min(retainedPolyline.FromPoint.M, retainedPolyline.ToPoint.M) + tolerance;
        var retainedFromM = Math.Max(retainedPolyline.FromPoint.M, retainedPolyline.ToPoint.M) - tolerance;

        if (_routeParametersModel.FromMeasure > retainedToM && _routeParametersModel.FromMeasure < retainedFromM && _routeParametersModel.ToMeasure > retainedToM && _routeParametersModel.ToMeasure < retainedFromM)
        {
          toolStripStatusLabel1.Text = string.Format(ESRI.Solutions.RoadsAndHighways.UI.Properties.Resources.ResultBranchedRoute, Properties.Resources.Retirement);
          routeParametersControl.FromMeasureError = toolStripStatusLabel1.Text;
          return false;
        }

        if (trueOrientation)
        {
          if (_routeParametersModel.FromMeasure > polyline1.FromPoint.M + tolerance && _routeParametersModel.FromMeasure < polyline1.ToPoint.M - tolerance && Math.Abs(_routeParametersModel.ToMeasure - polyline1.ToPoint.M) < tolerance)
          {
            toolStripStatusLabel1.Text = string.Format(ESRI.Solutions.RoadsAndHighways.UI.Properties.Resources.ResultGappedLollipopRoute, Properties.Resources.Retirement);
            routeParametersControl.FromMeasureError = toolStripStatusLabel1.Text;
            return false;
          }
        }
        else
        {
          if (_routeParametersModel.ToMeasure > polyline2.FromPoint.M + tolerance && _routeParametersModel.ToMeasure < polyline2.ToPoint.M - tolerance && Math.Abs(_routeParametersModel.FromMeasure - polyline2.FromPoint.M) < tolerance)
          {
            toolStripStatusLabel1.Text = string.Format(ESRI.Solutions.RoadsAndHighways.UI.Properties.Resources.ResultGappedLollipopRoute, Properties.Resources.Retirement);
            routeParametersControl.FromMeasureError = toolStripStatusLabel1.Text;
            return false;
          }
        }
      }

      return true;
    }
  }
}
