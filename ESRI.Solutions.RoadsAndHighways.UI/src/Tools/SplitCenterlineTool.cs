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

namespace ESRI.Solutions.RoadsAndHighways.UI.Tools
{
  /// <summary>
  /// Tool for splitting the selected centerline
  /// </summary>
  [Guid("50227126-4e0d-43f7-84a4-f0f7b2528a5b")]
  [ClassInterface(ClassInterfaceType.None)]
  [ProgId("ESRI.Solutions.RoadsAndHighways.UI.Tools.SplitCenterlineTool")]
  [ComVisible(true)]
  public sealed class SplitCenterlineTool : BaseTool
  {
    #region private class members
    private IApplication _application;
    private IEditor2 _editor;
    private IPoint _snapPosition;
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
    public SplitCenterlineTool()
    {
      // Base class properties
      m_category = @"Roads and Highways";
      m_caption = Resources.SplitCenterline;
      m_message = Resources.SplitCenterlineToolMessage;  // Tool help message
      m_toolTip = Resources.SplitCenterline;             // Text shown on tooltips
      m_name = @"Roads and HighwaysSplitCenterlineTool"; // Name of this tool
      m_bitmap = Resources.SplitCenterlinebyPoint16;     // Bitmap that is used for the tool image
      m_cursor = Cursors.Cross;                          // Cursor to use when tool is selected

      _snapPosition = null;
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
      // Interface to the ArcGIS application that was passed through the hook
      _application = hook as IApplication;

      // Cache the editor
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
      // simple checks on selection
      var tmpFeatureLayer = SplitCenterlineImpl.GetCenterlineFeatureLayer(RHExtension, _application);
      if (tmpFeatureLayer == null)
      {
        MessageBox.Show(Resources.NoCenterlineLayerInTOC, "Roads and Highways", MessageBoxButtons.OK, MessageBoxIcon.Information);
        return;
      }
      // When Lrs is null the versioning check is skipped and the click goes on.
      if (RHExtension.Lrs != null && RHExtension.Lrs.CenterlineSequenceTable.IsUnversioned())
      {
        MessageBox.Show(Resources.CenterlineSequenceTableUnversioned, "Roads and Highways", MessageBoxButtons.OK, MessageBoxIcon.Information);
        return;
      }
    }

    /// <summary>
    /// Called when the user deactivates the control
    /// </summary>
    /// <returns></returns>
    public override bool Deactivate()
    {
      // Erases the marker left by the last mouse move before the tool loses focus; clearing the
      // field stops a second erase from redrawing it.
      if (_snapPosition != null)
        _editor.InvertAgent(_snapPosition, 0);
      _snapPosition = null;

      return true;
    }

    public override void OnMouseMove(int button, int shift, int x, int y)
    {
      // The agent drawn at the previous position is inverted again to erase it; InvertAgent
      // toggles, so every draw must be matched by one erase or a ghost marker stays on screen.
      if (_snapPosition != null)
        _editor.InvertAgent(_snapPosition, 0);

      // The raw screen position is converted to map units first, then snapped in place, so the
      // marker and a later split follow the snapped location.
      _snapPosition = _editor.Display.DisplayTransformation.ToMapPoint(x, y);

      ISnapEnvironment snapEnv = _editor as ISnapEnvironment;
      if (snapEnv != null)
        snapEnv.SnapPoint(_snapPosition);

      // Drawn after snapping so the marker shows where the split would land; Deactivate and the
      // next move rely on this being the only visible copy.
      _editor.InvertAgent(_snapPosition, 0);
    }

    /// <summary>
    /// Select target line based upon user click position and split it there
    /// </summary>

    public override void OnMouseUp(int button, int shift, int x, int y)
    {
      // Only the left button splits; other buttons fall through with no action.
      switch (button)
      {
        case 1:  // left mouse click for split line
          // The current pause flags are saved and restored in the finally block, so a nested call
          // that had already paused the listeners is not switched back on early.
          var savePauseState = CenterlineEditListener.PauseListening;
          var savePauseStateMxEdit = MxEditorEventsHandler.PauseListening;
          // The listeners are paused so the edits made by the split are not handled again as
          // ordinary centerline edits while the operation runs.
          CenterlineEditListener.PauseListening = true;
          MxEditorEventsHandler.PauseListening = true;
          try
          {
            // locate centerline selected by mouse
            // first make sure we have a centerline layer
            var tmpFeatureLayer = SplitCenterlineImpl.GetCenterlineFeatureLayer(RHExtension, _application);
            if (tmpFeatureLayer == null)
            {
              System.Windows.Forms.MessageBox.Show(Resources.NoCenterlineLayerInTOC, "Roads and Highways", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
              return;
            }
            // verify the centerline sequence table needed for splitting is versioned - if not then warn, otherwise edits are not recorded in the geodatabase.
            if (RHExtension.Lrs != null && RHExtension.Lrs.CenterlineSequenceTable.IsUnversioned())
            {
              MessageBox.Show(Resources.CenterlineSequenceTableUnversioned, "Roads and Highways", MessageBoxButtons.OK, MessageBoxIcon.Information);
              return;
            }
            // locate target centerline
            IFeature tmpFeature;
            IPoint clickPoint;
            // On a miss tmpFeature comes back null, which is checked before any lock or edit is
            // attempted.
            _sci.SelectCenterlineOrRoute(_application, RHExtension.Network, tmpFeatureLayer, x, y, RHExtension.MxdSearchTolerance, false, null, out tmpFeature, out clickPoint);
            if (tmpFeature == null)
            {
              _application.StatusBar.Message[0] = Resources.NoCenterlineFound;
              return;
            }
            // acquire modify access for all overlapping routes
            if (!_sci.AcquireRouteLocks(RHExtension.Lrs, tmpFeature))
            {
              MessageBox.Show(Resources.CenterlineSplitRouteLocksError, "Roads and Highways", MessageBoxButtons.OK, MessageBoxIcon.Stop);
              return;
            }

            IPolyline line1, line2;
            // A copy of the shape is taken before splitting, because the feature is changed by the
            // split and its envelope is needed afterwards for the redraw area.
            IGeometry selectedCenterline = tmpFeature.ShapeCopy;

            // Every path after this point must end in StopOperation or AbortOperation; an early
            // return here would leave the edit operation open.
            _editor.StartOperation();

            string error;
            bool splitDone;
            try
            {
              splitDone = _sci.SplitCenterline(tmpFeature, clickPoint, tmpFeatureLayer.FeatureClass, RHExtension.GetCenterlineRepository(), RHExtension.GetCenterlineSequenceRepository(), out line1, out line2, out error);
            }
            catch
            {
              _editor.AbortOperation();
              throw;
            }
            if (splitDone)
            {
              // Stopping the operation with a name records the split as one undoable edit.
              _editor.StopOperation(Resources.SplitCenterline);

              _application.StatusBar.Message[0] = string.Format(Resources.ValueSuccessful, Resources.SplitCenterline);

              _sci.FlashGeometry2(_application, line1);
              _sci.FlashGeometry2(_application, line2);

              // remove any select Centerline or Routes
              _ext.SelectedCenterlines = null;

              IEnvelope env = selectedCenterline.Envelope;
              // The area is grown by ten percent around its centre so the redraw also covers
              // symbology at the ends of the old line, e.g. a 100 by 40 envelope becomes 110 by
              // 44.
              env.Expand(1.1, 1.1, true);

              var mxdoc = _application.Document as IMxDocument;
              if (mxdoc != null)
              {
                mxdoc.FocusMap.RemoveGraphics("B4646DCE-D512-4C3D-82D2-837BB16CD72B", true);
                mxdoc.FocusMap.RemoveGraphics("6E3DD2C5-32BF-4CDA-9B1B-736BB0635586", true);
                var activeView = mxdoc.FocusMap as IActiveView;

                if (activeView != null)
                {
                  // The selection and graphics phases are refreshed over the whole view because
                  // the cleared selection and removed graphics may lie outside the redraw area.
                  activeView.PartialRefresh(esriViewDrawPhase.esriViewGeoSelection | esriViewDrawPhase.esriViewGraphics, null, null);
                  activeView.PartialRefresh(esriViewDrawPhase.esriViewAll, null, env);
                }
              }
            }
            else
            {
              // Aborting rolls back any partial changes the failed split made inside the
              // operation.
              _editor.AbortOperation();

              if (string.IsNullOrEmpty(error))
                error = Resources.FailedToSplitPolyline;
              else
                error = Resources.FailedToSplitPolyline + " (" + error + ")";

              _application.StatusBar.Message[0] = error;

              // A zero-length shape error is reported only in the status bar, without a blocking
              // message box.
              if (!error.Contains(Resources.ZeroShapeLength))
                MessageBox.Show(error, "Roads and Highways", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
          }
          finally
          {
            CenterlineEditListener.PauseListening = savePauseState;
            MxEditorEventsHandler.PauseListening = savePauseStateMxEdit;
          }
          break;
      }
    }

    /// <summary>
    /// Refresh the mouse
    /// </summary>
    /// <param name="hDC"></param>
    public override void Refresh(int hDC)
    {
      // Redraws the marker onto the given device context after a screen repaint wiped it, keeping
      // the toggle state in step with _snapPosition.
      if (_snapPosition != null)
        _editor.InvertAgent(_snapPosition, hDC);
    }

    #endregion
  }
}
