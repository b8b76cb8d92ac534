/*
 * An ArcMap tool that lets the user pick a single feature from the LRS redline feature class,
 * either by dragging a box or by clicking. OnMouseDown clears earlier redline graphics and the
 * shared selection, finds the map layer for the redline class, and starts rubber-band envelope
 * feedback on the active view and on each viewer window. OnMouseMove stretches every feedback, and
 * OnMouseUp stops them, selects one feature under the layer's definition query, draws it as a
 * tagged overlay and stores it in the shared extension as the selected redline. The feedback
 * objects and _fl are set on mouse down and read on move and up, so the handlers rely on that
 * order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.ADF;
using ESRI.ArcGIS.ADF.BaseClasses;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Editor;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.SystemUI;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.UI;
using ESRI.Solutions.AdvancedLRS.UI.ExtensionMethods;
using ESRI.Solutions.RoadsAndHighways.Core;
using ESRI.Solutions.RoadsAndHighways.Core.Classes;
using Redline = ESRI.Solutions.RoadsAndHighways.Core.Classes.Redline;
using ESRI.Solutions.RoadsAndHighways.Core.Helpers;
using ESRI.Solutions.RoadsAndHighways.UI.ExtensionMethods;
using ESRI.Solutions.RoadsAndHighways.UI.Utils;

namespace ESRI.Solutions.RoadsAndHighways.UI.Tools
{
  /// <summary>
  /// Select Redline Feature Tool
  /// </summary>
  /// <seealso cref="ESRI.ArcGIS.ADF.BaseClasses.BaseTool" />
  /// <seealso cref="System.IDisposable" />
  [Guid("6a8a038c-76cd-41c8-be49-6dbb86133b06")]
  [ClassInterface(ClassInterfaceType.None)]
  [ProgId("ESRI.Solutions.RoadsAndHighways.UI.SelectRedlineFeatureTool")]
  [ComVisible(true)]
  public sealed class SelectRedlineFeatureTool : BaseTool, IDisposable
  {
    #region Private Members

    /// <summary>
    /// Enabled requires the focus map to hold a selectable layer of this geometry type.
    /// </summary>
    private const esriGeometryType GeometryTypeToCheckFor = esriGeometryType.esriGeometryPolyline;
    private System.Windows.Forms.Cursor _defaultCursor;
    private System.Windows.Forms.Cursor _dragCursor;
    private IApplication _application;
    private INewEnvelopeFeedback _envelopeFeedback;
    /// <summary>
    /// Set on each successful mouse down; OnMouseUp reads its definition expression to limit what
    /// can be selected.
    /// </summary>
    private IFeatureLayer _fl;
    /// <summary>
    /// One feedback per extra viewer window, created on mouse down and released and cleared on
    /// mouse up.
    /// </summary>
    private List<INewEnvelopeFeedback> _envelopFeedbackViewWins;

    #endregion Private Members

    #region "Region COM Registration Function(s)"

    /// <summary>
    /// Registration hooks run during COM registration so the class is listed among ArcMap commands.
    /// </summary>
    [ComRegisterFunction]
    [ComVisible(false)]
    private static void RegisterFunction(Type registerType)
    {
      ArcGISCategoryRegistration(registerType);
    }

    [ComUnregisterFunction]
    [ComVisible(false)]
    private static void UnregisterFunction(Type registerType)
    {
      ArcGISCategoryUnregistration(registerType);
    }

    private static void ArcGISCategoryRegistration(Type registerType)
    {
      // The doubled braces produce literal braces, giving a key of the form
      // HKEY_CLASSES_ROOT\CLSID\{guid} for this class's Guid attribute.
      MxCommands.Register(string.Format(@"HKEY_CLASSES_ROOT\CLSID\{{{0}}}", registerType.GUID));
    }

    private static void ArcGISCategoryUnregistration(Type registerType)
    {
      MxCommands.Unregister(string.Format(@"HKEY_CLASSES_ROOT\CLSID\{{{0}}}", registerType.GUID));
    }

    #endregion

    public SelectRedlineFeatureTool()
      : base()
    {
      m_category = "Roads and Highways";
      m_caption = Properties.Resources.ChooseRedline;
      m_message = Properties.Resources.SelectRedlineToolMessage;
      m_toolTip = Properties.Resources.ChooseRedline;
      m_name = "Roads and HighwaysChooseRedline";
      m_bitmap = Properties.Resources.SelectRedlineFeature16;

      _defaultCursor = System.Windows.Forms.Cursors.Arrow;
      try
      {
        // The drag cursor comes from embedded resource bytes; if they cannot be read, the arrow is
        // used instead so the tool stays usable, and the error is shown.
        using (var memoryStream = new System.IO.MemoryStream(Properties.Resources.SelectByPolygon))
        {
          _dragCursor = new System.Windows.Forms.Cursor(memoryStream);
        }
      }
      catch (Exception exception)
      {
        _dragCursor = _defaultCursor;
        Trace.WriteLine(exception.Message, "Invalid Cursor");
        MsgHelper.ShowExceptionMessage(exception, AdvancedLRS.Core.Properties.Resources.Error);
      }

      // The tool starts with the arrow and shows the drag cursor only while a box is being
      // dragged.
      m_cursor = _defaultCursor;
    }

    #region IDisposable Implementation

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Cursors are released only when disposing is true, but the COM feedback references are
    /// released in both cases.
    /// </summary>
    private void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (_defaultCursor != null)
        {
          // The stock Arrow cursor is shared, so it is compared by reference and never disposed;
          // _dragCursor may also be the Arrow after the constructor fallback.
          if (_defaultCursor != System.Windows.Forms.Cursors.Arrow)
            _defaultCursor.Dispose();
          _defaultCursor = null;
        }
        if (_dragCursor != null)
        {
          if (_dragCursor != System.Windows.Forms.Cursors.Arrow)
            _dragCursor.Dispose();
          _dragCursor = null;
        }
      }

      _application = null;
      _fl = null;
      if (_envelopFeedbackViewWins != null)
      {
        foreach (var envelope in _envelopFeedbackViewWins)
        {
          envelope.ReleaseComObject();
        }
        _envelopFeedbackViewWins = null;
      }
      if (_envelopeFeedback != null)
      {
        _envelopeFeedback.ReleaseComObject();
        _envelopeFeedback = null;
      }
    }

    #endregion IDisposable Implementation

    #region Overriden Class Methods

    /// <summary>Gets a value indicating whether this tool is enabled.</summary>
    /// <value>
    ///   <c>true</c> if this instance is enabled; otherwise, <c>false</c>.
    /// </value>
    public override bool Enabled
    {
      // The checks run in order. The tooltip switches to the disabled text after the network check
      // and returns to the normal text only once a versioned edit session is found, so the tooltip
      // explains a missing edit session.
      get
      {
        if (_application == null)
          return false;
        if (!_application.IsRoadsAndHighwaysExtensionEnabled())
          return false;

        IHighwaysToolsShared highwaysToolsShared = _application.GetHighwaysToolsSharedExt();
        if (highwaysToolsShared == null || highwaysToolsShared.PersistedNetworkFeatureClass == null)
          return false;

        m_toolTip = Properties.Resources.SelectRedlineToolTip_Disabled;

        IEditor2 editor2 = _application.GetEditor();
        if (editor2 == null || editor2.EditState != esriEditState.esriStateEditing)
          return false;
        // Edit sessions in non-versioned mode disable the tool.
        if (editor2.EditWorkspace.IsInNonVersionedEditSessionMode())
          return false;

        m_toolTip = Properties.Resources.ChooseRedline;

        IMap map = _application.GetMap();
        if (map == null)
          return false;

        // is there a selectable polyline layer
        return map.DoesExistSelectableGeoFeatureLayer(GeometryTypeToCheckFor);
      }
    }

    /// <summary>Occurs when the tool is created.</summary>
    /// <param name="hook">The hook.</param>
    public override void OnCreate(object hook)
    {
      // m_enabled is true only when the hook is ArcMap; other hosts leave _application possibly
      // null, which Enabled treats as disabled.
      _application = hook as IApplication;
      m_enabled = hook is IMxApplication;
    }

    /// <summary>Occurs when the screen receives a MouseDown.</summary>
    public override void OnMouseDown(int button, int shift, int x, int y)
    {
      // Only the left button starts a selection.
      if (button != 1) // left mouse button
        return;

      IActiveView activeView = _application.GetActiveView();
      if (activeView == null)
        return;

      // Converts the screen pixel to map coordinates to anchor the box.
      IPoint mousePoint = (_application as IMxApplication).Display.DisplayTransformation.ToMapPoint(x, y);
      if (mousePoint == null)
        return;

      IHighwaysToolsShared highwaysToolsShared = _application.GetHighwaysToolsSharedExt();

      // Without an LRS there is no redline class to search, so no drag begins.
      if (highwaysToolsShared.Lrs == null)
      {
        MsgHelper.ShowInfoMesssage(Properties.Resources.SelectNetworkLRSNotSpecified, Properties.Resources.ValidationUtilities);
        return;
      }

      // Clean up first
      UtilsCleanup.RemoveRedlineRelatedGraphics(_application);
      // The previous selection is cleared first, so a failed attempt leaves no redline selected.
      highwaysToolsShared.RedlineSelected = null;

      // Uses the first map layer whose feature class is the LRS redline class.
      _fl = _application.GetMap().GetFirstFeatureLayerUsingThisFeatureClass(highwaysToolsShared.Lrs.RedlineFeatureClass);
      if (_fl == null)
      {
        MsgHelper.ShowProblemMesssage(Properties.Resources.RedlineFeatureClassNotFound, Properties.Resources.Redline, String.Empty);
        return;
      }

      IGeoFeatureLayer geoFeatureLayer = _fl as IGeoFeatureLayer;
      // Layers that are not geo feature layers skip the selectable check.
      if (geoFeatureLayer != null && !geoFeatureLayer.Selectable)
      {
        MsgHelper.ShowProblemMesssage(Properties.Resources.RedlineFeatureClassNotSelectable, Properties.Resources.Redline, String.Empty);
        return;
      }

      // The main feedback is anchored at the press point on the active view's display.
      _envelopeFeedback = new NewEnvelopeFeedbackClass();
      _envelopeFeedback.Display = activeView.ScreenDisplay;
      _envelopeFeedback.Start(mousePoint);

      // INewEnvelopeFeedback for other Viewer Windows
      _envelopFeedbackViewWins = new List<INewEnvelopeFeedback>();
      // Each viewer window gets its own feedback, started at the same map point, so the box is
      // drawn in every window.
      foreach (IScreenDisplay screenDisplay in _application.ScreenDisplaysOfViewWindows())
      {
        _envelopFeedbackViewWins.Add(new NewEnvelopeFeedbackClass() { Display = screenDisplay });
      }
      foreach (var newEnvelopeFeedback in _envelopFeedbackViewWins)
      {
        newEnvelopeFeedback.Start(mousePoint);
      }

      m_cursor = _dragCursor;
    }

    /// <summary>Occurs when the mouse moves.</summary>
    public override void OnMouseMove(int button, int shift, int x, int y)
    {
      if (button != 1) // left mouse button
        return;
      // With no drag in progress, only the cursor is reset.
      if (_envelopeFeedback == null)
      {
        m_cursor = _defaultCursor;
        return;
      }
      IActiveView activeView = _application.GetActiveView();
      if (activeView == null)
        return;

      IPoint mousePoint = (_application as IMxApplication).Display.DisplayTransformation.ToMapPoint(x, y);
      _envelopeFeedback.MoveTo(mousePoint);

      m_cursor = _dragCursor;

      // The list exists here because a non-null _envelopeFeedback means mouse down created it.
      foreach (var newEnvelopeFeedback in _envelopFeedbackViewWins)
      {
        newEnvelopeFeedback.MoveTo(mousePoint);
      }
    }

    /// <summary>Occurs when the mouse button goes up.</summary>
    public override void OnMouseUp(int button, int shift, int x, int y)
    {
      if (button != 1) // left mouse button
        return;

      m_cursor = _defaultCursor;

      if (_envelopeFeedback == null)
        return;

      // Stop returns the dragged envelope; the feedback is released right away, so later moves
      // fall into the no-drag branch.
      IEnvelope envelope = _envelopeFeedback.Stop();
      _envelopeFeedback.ReleaseComObject();
      _envelopeFeedback = null;

      IMxDocument mxDoc = _application.Document as IMxDocument;
      if (mxDoc == null)
        return;
      IMap map = mxDoc.FocusMap;
      IActiveView activeView = mxDoc.ActiveView;

      // An empty full extent means there is nothing to select.
      if (map == null || activeView == null || activeView.FullExtent.IsEmpty)
      {
        return;
      }

      // A click or a flat box becomes a square of twice the search tolerance around the release
      // point; with a tolerance of 3 at (100, 50), the rectangle spans 97 to 103 across and 47 to
      // 53 down before being converted to map units.
      if (envelope == null || envelope.IsEmpty || envelope.Width <= 0 || envelope.Height <= 0)
      {
        tagRECT trackRectangle = new tagRECT();
        trackRectangle.left = x - mxDoc.SearchTolerancePixels;
        trackRectangle.top = y - mxDoc.SearchTolerancePixels;
        trackRectangle.right = x + mxDoc.SearchTolerancePixels;
        trackRectangle.bottom = y + mxDoc.SearchTolerancePixels;

        envelope = new EnvelopeClass();
        // The combined flags ask for a position conversion from device pixels to map coordinates.
        activeView.ScreenDisplay.DisplayTransformation.TransformRect(envelope, ref trackRectangle, (int)(esriDisplayTransformationConstants.esriTransformPosition | esriDisplayTransformationConstants.esriTransformToMap));
        envelope.SpatialReference = map.SpatialReference;
      }

      // Earlier overlays carry the same tag used by AddGraphic below, so removing them keeps at
      // most one overlay on the map.
      map.RemoveGraphics("F3AC363D-8BD4-4973-9763-C342164F77E8", true);

      IHighwaysToolsShared highwaysToolsShared = _application.GetHighwaysToolsSharedExt();

      // The search covers only the redline class.
      IList<IFeatureClass> featClassesToSelectFrom = GetFeatureClassesToSearch(highwaysToolsShared);

      IFeatureLayerDefinition2 fLayerDef = _fl as IFeatureLayerDefinition2;
      // Picks one feature inside the envelope, restricted by the layer's definition query so
      // features the layer hides are not chosen.
      IFeature singleGeoFeatureSelected = UtilsSelection.SelectSingleFromGeoFeatureLayers3(featClassesToSelectFrom, envelope, fLayerDef.DefinitionExpression);

      if (singleGeoFeatureSelected != null)
      {
        IRgbColor overlayColor = ArcObjectsColor.RgbColorRed;
        // The check is an exact equality, so Ctrl combined with another modifier keeps the red
        // color.
        if (System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Control)
        {
          overlayColor = ArcObjectsColor.ColorLawnGreen;
        }
        // Add overlay

        map.AddGraphic(singleGeoFeatureSelected.Shape, overlayColor, overlayColor, "F3AC363D-8BD4-4973-9763-C342164F77E8", false);
        // The redline is built with the LRS and the network's field separator and stored in the
        // shared extension for other tools.
        Redline redline = new Core.Classes.Redline(singleGeoFeatureSelected,
                                                             highwaysToolsShared.Lrs,
                                                             highwaysToolsShared.Network.FieldSeparator);
        highwaysToolsShared.RedlineSelected = redline;

        // For geometry to measure if control is down
        if (System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Control)
        {
          IGeometryDef calPointGeomDef;
          double calPointsXYScale;
          double calXyTol;
          double calXyTolMin;
          double calXyTolMax;
          highwaysToolsShared.GetDomainInfoCalPoints(out calPointGeomDef, out calPointsXYScale, out calXyTol, out calXyTolMin, out calXyTolMax);

          IGeometryDef centerlineGeomDef;
          double centerlineXYScale;
          double centerlineXyTol;
          double centerlineXyTolMin;
          double centerlineXyTolMax;
          highwaysToolsShared.GetDomainInfoCenterline(out centerlineGeomDef, out centerlineXYScale, out centerlineXyTol, out centerlineXyTolMin, out centerlineXyTolMax);

          IGeometryDef redlineGeomDef;
          double redlineZScale;
          double redlineZTol;
          highwaysToolsShared.GetZDomainInfoRedline(out redlineGeomDef, out redlineZScale, out redlineZTol);


          // ShapeCopy gives the centerline its own geometry, separate from the feature's shape.
          AdvancedLRS.Core.Centerline centerline = new AdvancedLRS.Core.Centerline
          {
            Shape = singleGeoFeatureSelected.ShapeCopy
          };

          // Replaces any earlier centerline selection with this single feature.
          highwaysToolsShared.SelectedCenterlines = new List<AdvancedLRS.Core.Centerline> { centerline };

        }
      }
      else
      {
        // No feature found
        _application.StatusBar.set_Message(0, Properties.Resources.RedlineNotFound);
      }
      // Only the graphics phase is redrawn; viewer windows are refreshed separately.
      activeView.PartialRefresh(esriViewDrawPhase.esriViewGraphics, null, null);
      _application.RefreshViewerWindows();

      // Cleanup
      foreach (var newEnvelopeFeedback in _envelopFeedbackViewWins)
      {
        // The viewer feedbacks are released and the list is emptied; the next mouse down creates a
        // new list.
        newEnvelopeFeedback.ReleaseComObject();
      }
      _envelopFeedbackViewWins.Clear();
    }

    /// <summary>
    /// Builds a new list on each call that holds only the LRS redline feature class.
    /// </summary>
    private static IList<IFeatureClass> GetFeatureClassesToSearch(IHighwaysToolsShared highwaysToolsShared)
    {
      IList<IFeatureClass> retVal = new List<IFeatureClass>();

      retVal.Add(highwaysToolsShared.Lrs.RedlineFeatureClass);

      return retVal;
    }

    #endregion Overriden Class Methods
  }
}
