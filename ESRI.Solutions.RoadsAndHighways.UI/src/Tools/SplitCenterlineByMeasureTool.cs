using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.ADF.BaseClasses;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Editor;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.UI.ExtensionMethods;
using ESRI.Solutions.RoadsAndHighways.Core;
using ESRI.Solutions.RoadsAndHighways.UI.ExtensionMethods;
using ESRI.Solutions.RoadsAndHighways.UI.HelperClasses;
using ESRI.Solutions.RoadsAndHighways.UI.Properties;
using ESRI.Solutions.RoadsAndHighways.UI.Utils;
using ESRI.Solutions.RoadsAndHighways.UI.Listeners;
using ESRI.Solutions.AdvancedLRS.UI.Extension;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.UI;
using ESRI.Solutions.RoadsAndHighways.UI.Forms;

namespace ESRI.Solutions.RoadsAndHighways.UI.Tools
{
  /// <summary>
  /// Tool for splitting a centerline at a route measure: a click picks the route of the chosen
  /// network, the user gives the measure, and the centerline of that route at the measure is split
  /// there
  /// </summary>
  [Guid("c3e2a7d1-5b84-4f0e-9a61-2d8b7e4f1c39")]
  [ClassInterface(ClassInterfaceType.None)]
  [ProgId("ESRI.Solutions.RoadsAndHighways.UI.Tools.SplitCenterlineByMeasureTool")]
  [ComVisible(true)]
  public sealed class SplitCenterlineByMeasureTool : BaseTool
  {
    #region private class members
    private IApplication _application;
    private IEditor2 _editor;
    private IHighwaysToolsShared _ext;
    private SplitCenterlineImpl _sci;
    #endregion

    #region private for registration

    /// <summary>
    /// Required method for ArcGIS Component Category registration -
    /// Registers the extension with the ArcGIS Component Category.
    /// </summary>
    /// <param name="registerType"></param>
    [ComRegisterFunction, ComVisible(false)]
    private static void RegisterFunction(Type registerType)
    {
      ArcGISCategoryRegistration(registerType);
    }

    /// <summary>
    /// Required method for ArcGIS Component Category unregistration -
    /// Unregister the extension with the ArcGIS Component Category.
    /// </summary>
    /// <param name="registerType"></param>
    [ComUnregisterFunction, ComVisible(false)]
    private static void UnregisterFunction(Type registerType)
    {
      ArcGISCategoryUnregistration(registerType);
    }
    /// <summary>
    /// set onto the MxCommands
    /// </summary>
    /// <param name="registerType"></param>
    private static void ArcGISCategoryRegistration(Type registerType)
    {
      string regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
      MxCommands.Register(regKey);
    }
    /// <summary>
    /// remove from MxCommands
    /// </summary>
    /// <param name="registerType"></param>
    private static void ArcGISCategoryUnregistration(Type registerType)
    {
      string regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
      MxCommands.Unregister(regKey);
    }

    private IHighwaysToolsShared RHExtension
    {
      get
      {
        // The extension is looked up lazily because Enabled may be queried before OnCreate has set
        // _application.
        if (_ext == null && _application != null)
        {
          _ext = _application.GetHighwaysToolsSharedExt();
        }
        return _ext;
      }
    }
    #endregion

    /// <summary>
    /// Class constructor
    /// </summary>
    public SplitCenterlineByMeasureTool()
    {
      // Base class properties
      m_category = @"Roads and Highways";
      m_caption = Resources.SplitCenterlineByMeasure;
      m_message = Resources.SplitCenterlineByMeasureToolMessage;  // Tool help message
      m_toolTip = Resources.SplitCenterlineByMeasure;             // Text shown on tooltips
      m_name = @"Roads and HighwaysSplitCenterlineByMeasureTool"; // Name of this tool
      m_bitmap = Resources.Split_CenterlinebyMeasure16;           // Bitmap that is used for the tool image
      m_cursor = Cursors.Cross;                                   // Cursor to use when tool is selected
    }


    #region overridden methods
    /// <summary>
    /// Enable the tool
    /// </summary>
    public override bool Enabled
    {
      get
      {
        return CommandUtils.CanEnableCenterlineEditingTool(_application, RHExtension);
      }
    }
    /// <summary>
    /// Called when the tool is created on the toolbar.
    /// </summary>
    public override void OnCreate(object hook)
    {
      _application = hook as IApplication;

      _editor = _application.GetEditor();
      _ext = _application.GetHighwaysToolsSharedExt();
      m_enabled = (hook is IMxApplication);

      _sci = new SplitCenterlineImpl(_application);
    }

    /// <summary>
    /// Called when the tool is clicked.
    /// Checks that a centerline layer exists and the centerline sequence table is versioned
    /// </summary>
    public override void OnClick()
    {
      var tmpFeatureLayer = SplitCenterlineImpl.GetCenterlineFeatureLayer(RHExtension, _application);
      if (tmpFeatureLayer == null)
      {
        MessageBox.Show(Resources.NoCenterlineLayerInTOC, "Roads and Highways", MessageBoxButtons.OK, MessageBoxIcon.Information);
        return;
      }
      if (RHExtension.Lrs != null && RHExtension.Lrs.CenterlineSequenceTable.IsUnversioned())
      {
        MessageBox.Show(Resources.CenterlineSequenceTableUnversioned, "Roads and Highways", MessageBoxButtons.OK, MessageBoxIcon.Information);
      }
    }

    /// <summary>
    /// Removes the point of the last measure from the map.
    /// </summary>
    public override bool Deactivate()
    {
      _sci.AddMeasureGraphicToMap(null);
      return true;
    }

    /// <summary>
    /// Pick the route under the click, ask for the measure and split the route's centerline where
    /// the measure falls.
    /// </summary>
    public override void OnMouseUp(int button, int shift, int x, int y)
    {
      if (button != 1)
        return;

      var savePauseState = CenterlineEditListener.PauseListening;
      var savePauseStateMxEdit = MxEditorEventsHandler.PauseListening;
      CenterlineEditListener.PauseListening = true;
      MxEditorEventsHandler.PauseListening = true;
      try
      {
        var tmpFeatureLayer = SplitCenterlineImpl.GetCenterlineFeatureLayer(RHExtension, _application);
        if (tmpFeatureLayer == null)
        {
          MessageBox.Show(Resources.NoCenterlineLayerInTOC, "Roads and Highways", MessageBoxButtons.OK, MessageBoxIcon.Information);
          return;
        }
        if (RHExtension.Lrs != null && RHExtension.Lrs.CenterlineSequenceTable.IsUnversioned())
        {
          MessageBox.Show(Resources.CenterlineSequenceTableUnversioned, "Roads and Highways", MessageBoxButtons.OK, MessageBoxIcon.Information);
          return;
        }

        // locate the route of the chosen network under the click
        Network network = RHExtension.Network;
        IFeature routeFeature = null;
        NetworkRoute route = null;
        string measure = null, unitName = null;
        if (network != null && RHExtension.FeatureLayer != null)
        {
          var networkRouteRepository = new NetworkRouteRepository(RHExtension.Lrs, network.NetworkId, false, null) { TemporalViewDate = RHExtension.TemporalDate };
          IPoint clickPoint;
          _sci.SelectCenterlineOrRoute(_application, network, RHExtension.FeatureLayer, x, y, RHExtension.MxdSearchTolerance, true, networkRouteRepository, out routeFeature, out clickPoint);
          if (routeFeature != null)
            _sci.GetRouteInfo(routeFeature, clickPoint, networkRouteRepository, network, out route, out measure, out unitName);
        }
        if (route == null)
        {
          _application.StatusBar.Message[0] = Resources.NoRouteFound;
          return;
        }

        // the measure at the click is offered; the user gives the one to split at
        using (var form = new SplitCenterlineByMeasureForm(network.GetRouteId(route), measure, unitName))
        {
          if (form.ShowDialog(new Win32WindowWrapper(new IntPtr(_application.hWnd))) != DialogResult.OK)
            return;
          measure = form.Measure;
        }

        IPoint splitPoint;
        string error;
        if (!_sci.ValidateMeasure(network, routeFeature.ShapeCopy as IPolyline, measure, out splitPoint, out error))
        {
          MessageBox.Show(error, "Roads and Highways", MessageBoxButtons.OK, MessageBoxIcon.Information);
          return;
        }
        _sci.AddMeasureGraphicToMap(splitPoint);

        // the centerline of the route at that measure
        IFeature tmpFeature;
        _sci.GetCenterline(RHExtension.Lrs, network, route, tmpFeatureLayer.FeatureClass, splitPoint, out tmpFeature);
        if (tmpFeature == null)
        {
          _application.StatusBar.Message[0] = string.Format(Resources.NoCenterlineFoundAtMValue, measure);
          return;
        }
        if (!_sci.AcquireRouteLocks(RHExtension.Lrs, tmpFeature))
        {
          MessageBox.Show(Resources.CenterlineSplitRouteLocksError, "Roads and Highways", MessageBoxButtons.OK, MessageBoxIcon.Stop);
          return;
        }

        IPolyline line1, line2;
        IGeometry selectedCenterline = tmpFeature.ShapeCopy;

        _editor.StartOperation();
        bool splitDone;
        try
        {
          splitDone = _sci.SplitCenterline(tmpFeature, splitPoint, tmpFeatureLayer.FeatureClass, RHExtension.GetCenterlineRepository(), RHExtension.GetCenterlineSequenceRepository(), out line1, out line2, out error);
        }
        catch
        {
          _editor.AbortOperation();
          throw;
        }
        if (splitDone)
        {
          _editor.StopOperation(Resources.SplitCenterlineByMeasure);

          _application.StatusBar.Message[0] = string.Format(Resources.ValueSuccessful, Resources.SplitCenterlineByMeasure);

          _sci.FlashGeometry2(_application, line1);
          _sci.FlashGeometry2(_application, line2);

          // remove any select Centerline or Routes
          _ext.SelectedCenterlines = null;

          IEnvelope env = selectedCenterline.Envelope;
          env.Expand(1.1, 1.1, true);

          var activeView = _application.GetActiveView();
          if (activeView != null)
          {
            activeView.PartialRefresh(esriViewDrawPhase.esriViewGeoSelection | esriViewDrawPhase.esriViewGraphics, null, null);
            activeView.PartialRefresh(esriViewDrawPhase.esriViewAll, null, env);
          }
        }
        else
        {
          _editor.AbortOperation();

          if (string.IsNullOrEmpty(error))
            error = Resources.FailedToSplitPolyline;
          else
            error = Resources.FailedToSplitPolyline + " (" + error + ")";

          _application.StatusBar.Message[0] = error;

          if (!error.Contains(Resources.ZeroShapeLength))
            MessageBox.Show(error, "Roads and Highways", MessageBoxButtons.OK, MessageBoxIcon.Stop);
        }
      }
      finally
      {
        CenterlineEditListener.PauseListening = savePauseState;
        MxEditorEventsHandler.PauseListening = savePauseStateMxEdit;
      }
    }
    #endregion
  }
}
