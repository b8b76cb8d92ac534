/*
 * Clears the state that the highways tools keep in a shared extension object, and removes tool
 * graphics from the focus map of the current ArcMap document. CleanUp runs up to three steps in a
 * fixed order, each chosen by its own flag: reset the user state, remove graphics, then reset the
 * layer and tolerance. keepCenterlinesSelected is passed to the first two steps, so the centerline
 * selection and its two graphic identifiers survive. The two public Remove methods give narrower
 * sets of the same removal, each followed by a view refresh.
 */
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Framework;
using ESRI.Solutions.RoadsAndHighways.Core;
using ESRI.Solutions.RoadsAndHighways.UI.ExtensionMethods;

namespace ESRI.Solutions.RoadsAndHighways.UI.Utils
{
  public static class UtilsCleanup
  {
    /// <summary>
    /// The flags are independent, so all false does nothing. When the extension is missing, the
    /// matching state step is skipped instead of throwing.
    /// </summary>
    public static void CleanUp(IApplication application, bool removeGraphics, bool userExtObjectsCleanup,
                               bool lrsExtObjectsCleanup, bool keepCenterlinesSelected)
    {
      if (userExtObjectsCleanup)
      {
        SetUserExtensionObjectsToNull(application, keepCenterlinesSelected);
      }

      if (removeGraphics)
      {
        RemoveGraphics(application, keepCenterlinesSelected);
      }

      if (lrsExtObjectsCleanup)
      {
        SetLrsExtensionObjectsToNull(application);
      }
    }

    private static void RemoveGraphics(IApplication application, bool keepCenterlinesSelected)
    {
      // Each lookup below ends the method early on failure. Nothing is removed or refreshed unless
      // the document is an ArcMap document whose focus map is also an active view.
      var mxDoc = application.Document as IMxDocument;
      if (mxDoc == null)
      {
        return;
      }

      var activeView = mxDoc.FocusMap as IActiveView;
      if (activeView == null)
      {
        return;
      }

      IMap map = mxDoc.FocusMap;
      if (map == null)
      {
        return;
      }

      //Remove host objects for prior edit point selections.
      map.RemoveGraphics("F3AC363D-8BD4-4973-9763-C342164F77E8", true);
      map.RemoveGraphics("9BA0F58E-01D1-4DB0-A55D-7DCDBD9266B2", true);
      map.RemoveGraphics("50E641E2-E8CF-4DCE-868A-D05BCFC22FDF", true);
      map.RemoveGraphics("34DCC1F5-9DBE-4CC9-9C60-28ECEDBF6532", true);
      map.RemoveGraphics("EAC2B4DC-F746-4494-BBB3-A8CE1DF12C39", true);
      map.RemoveGraphics("02DF58EF-90EF-4AEE-80A9-DF6912FC1081", true);
      map.RemoveGraphics("270CCF7B-8F38-4DD2-9C5B-C20A9371094E", true);
      map.RemoveGraphics("5E4F5983-EE38-4A8C-B700-9A6B79833637", true);

      // These two identifiers belong to the centerline selection, so they stay on the map when the
      // caller keeps centerlines. RemoveCenterlineRelatedObjectsAndGraphics removes the same two.
      if (!keepCenterlinesSelected)
      {
        map.RemoveGraphics("B4646DCE-D512-4C3D-82D2-837BB16CD72B", true);
        map.RemoveGraphics("6E3DD2C5-32BF-4CDA-9B1B-736BB0635586", true);
      }

      // Redraws only the graphics phase of the whole view, then refreshes the application's viewer
      // windows so the removal shows in them too.
      activeView.PartialRefresh(esriViewDrawPhase.esriViewGraphics, null, null);
      application.RefreshViewerWindows();
    }

    /// <summary>
    /// Takes no keep flag. It removes the eight identifiers that RemoveGraphics always removes,
    /// plus the second centerline identifier, but leaves the first centerline identifier on the
    /// map.
    /// </summary>
    public static void RemoveRedlineRelatedGraphics(IApplication application)
    {
      if (application == null)
      {
        return;
      }

      var mxDoc = application.Document as IMxDocument;
      if (mxDoc == null)
      {
        return;
      }

      IMap map = mxDoc.FocusMap;
      var activeView = mxDoc.FocusMap as IActiveView;
      if (activeView == null || map == null)
      {
        return;
      }

      //Remove host objects for prior edit point selections.
      map.RemoveGraphics("F3AC363D-8BD4-4973-9763-C342164F77E8", true);
      map.RemoveGraphics("9BA0F58E-01D1-4DB0-A55D-7DCDBD9266B2", true);
      map.RemoveGraphics("50E641E2-E8CF-4DCE-868A-D05BCFC22FDF", true);
      map.RemoveGraphics("34DCC1F5-9DBE-4CC9-9C60-28ECEDBF6532", true);
      map.RemoveGraphics("EAC2B4DC-F746-4494-BBB3-A8CE1DF12C39", true);
      map.RemoveGraphics("02DF58EF-90EF-4AEE-80A9-DF6912FC1081", true);
      map.RemoveGraphics("270CCF7B-8F38-4DD2-9C5B-C20A9371094E", true);
      map.RemoveGraphics("6E3DD2C5-32BF-4CDA-9B1B-736BB0635586", true);
      map.RemoveGraphics("5E4F5983-EE38-4A8C-B700-9A6B79833637", true);

      activeView.PartialRefresh(esriViewDrawPhase.esriViewGraphics, null, null);
      application.RefreshViewerWindows();
    }

    public static void RemoveCenterlineRelatedObjectsAndGraphics(IApplication application)
    {
      // The centerline selection is cleared before the document checks, so it is reset even when
      // the graphics step below returns early.
      IHighwaysToolsShared highwaysToolsShared = application.GetHighwaysToolsSharedExt();
      if (highwaysToolsShared != null)
      {
        highwaysToolsShared.SelectedCenterlines = null;
      }

      if (application == null)
      {
        return;
      }

      var mxDoc = application.Document as IMxDocument;
      if (mxDoc == null)
      {
        return;
      }

      IMap map = mxDoc.FocusMap;
      var activeView = mxDoc.FocusMap as IActiveView;
      if (activeView == null || map == null)
      {
        return;
      }

      map.RemoveGraphics("B4646DCE-D512-4C3D-82D2-837BB16CD72B", true);
      map.RemoveGraphics("6E3DD2C5-32BF-4CDA-9B1B-736BB0635586", true);

      activeView.PartialRefresh(esriViewDrawPhase.esriViewGraphics, null, null);
      application.RefreshViewerWindows();
    }

    private static void SetUserExtensionObjectsToNull(IApplication application, bool keepCenterlinesSelected)
    {
      IHighwaysToolsShared highwaysToolsShared = application.GetHighwaysToolsSharedExt();
      if (highwaysToolsShared != null)
      {
        highwaysToolsShared.RedlineSelected = null;
        highwaysToolsShared.TemporalDate = null;
        // NaN makes every comparison with FirstM or LastM false until new values are assigned.
        highwaysToolsShared.FirstM = double.NaN;
        highwaysToolsShared.LastM = double.NaN;
        if (!keepCenterlinesSelected)
        {
          highwaysToolsShared.SelectedCenterlines = null;
        }
      }
    }

    /// <summary>
    /// CleanUp runs this last, after any graphics removal.
    /// </summary>
    private static void SetLrsExtensionObjectsToNull(IApplication application)
    {
      IHighwaysToolsShared highwaysToolsShared = application.GetHighwaysToolsSharedExt();
      if (highwaysToolsShared != null)
      {
        highwaysToolsShared.FeatureLayer = null;
        highwaysToolsShared.PersistedNetworkFeatureClass = null;
        highwaysToolsShared.MxdSearchTolerance = 0;
      }
    }
  }
}
