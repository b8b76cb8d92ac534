using ESRI.ArcGIS.ADF;
using ESRI.ArcGIS.ADF.BaseClasses;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.UI.Extension;
using ESRI.Solutions.RoadsAndHighways.Core;
using ESRI.Solutions.RoadsAndHighways.UI.ExtensionMethods;
using ESRI.Solutions.RoadsAndHighways.UI.Listeners;
using ESRI.Solutions.RoadsAndHighways.UI.Properties;
using ESRI.Solutions.RoadsAndHighways.UI.Utils;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace ESRI.Solutions.RoadsAndHighways.UI.Tools
{
    /// <summary>
    /// A command that reverses the orientation of the selected source geometries under the clicked point.
    /// </summary>
    /// <seealso cref="ESRI.ArcGIS.ADF.BaseClasses.BaseCommand" />
    [Guid("1fb69d53-cb19-4341-946b-34e81efa48a4")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("ESRI.Solutions.RoadsAndHighways.UI.Tools.FlipSelectedSourceGeometryCmd")]
    [ComVisible(true)]
    public sealed class FlipSelectedSourceGeometryCmd : BaseCommand
    {
        /// <summary>
        /// Hold the application.
        /// </summary>
        // To be initialized in OnCreate()
        private IApplication _application;

        #region Component Category Registration

        /// <summary>
        /// Registers the function.
        /// </summary>
        ///
        /// <param name="registerType">
        /// Type of the register.
        /// </param>
        [ComRegisterFunction]
        [ComVisible(false)]
        private static void RegisterFunction(System.Type registerType)
        {
            // Required for ArcGIS Component Category Registrar support
            ArcGISCategoryRegistration(registerType);
        }

        /// <summary>
        /// Unregister function.
        /// </summary>
        ///
        /// <param name="registerType">
        /// Type of the register.
        /// </param>
        [ComUnregisterFunction]
        [ComVisible(false)]
        private static void UnregisterFunction(System.Type registerType)
        {
            // Required for ArcGIS Component Category Registrar support
            ArcGISCategoryUnregistration(registerType);
        }

        #region ArcGIS Component Category Registrar generated code

        /// <summary>
        /// Required method for ArcGIS Component Category registration - Do not modify the contents
        /// of this method with the code editor.
        /// </summary>
        ///
        /// <param name="registerType">
        /// Type of the register.
        /// </param>
        private static void ArcGISCategoryRegistration(System.Type registerType)
        {
            string regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
            MxCommands.Register(regKey);
        }

        /// <summary>
        /// Required method for ArcGIS Component Category unregistration - Do not modify the
        /// contents of this method with the code editor.
        /// </summary>
        ///
        /// <param name="registerType">
        /// Type of the register.
        /// </param>
        private static void ArcGISCategoryUnregistration(System.Type registerType)
        {
            string regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
            MxCommands.Unregister(regKey);
        }

        #endregion

        #endregion Component Category Registration

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="FlipSelectedSourceGeometryCmd"/> class.
        /// </summary>
        public FlipSelectedSourceGeometryCmd()
        {
            // Localize the base class properties
            base.m_category = "Roads and Highways";
            base.m_caption = Resources.FlipGeometry;
            base.m_message = Resources.FlipGeometryToolMessage;
            base.m_toolTip = Resources.FlipGeometry;
            base.m_name = "Roads and HighwaysFlipGeometryTool";
            base.m_bitmap = Resources.GenericRefresh10;
        }

        #endregion Constructor

        #region Base Class Overrides

        /// <summary>
        /// Occurs when this command is created.
        /// </summary>
        ///
        /// <param name="hook">
        /// Instance of the application.
        /// </param>
        public override void OnCreate(object hook)
        {
            if (hook == null)
            {
                return;
            }

            // Set the application
            _application = hook as IApplication;
            m_enabled = hook is IMxApplication;
        }

        /// <summary>
        /// Overridden. Occurs when this command is clicked.
        /// </summary>
        public override void OnClick()
        {
            // The current pause flags are saved so the finally block restores them rather than
            // forcing false. This keeps an outer pause intact.
            bool originalCenterlineListeningSetting = CenterlineEditListener.PauseListening;
            // The second listener flag is saved for the same reason.
            bool originalMxEventListeningSetting = MxEditorEventsHandler.PauseListening;

            // Set flags so that we don't start adding sources in create route workflows if test
            // lines etc. are created
            CenterlineEditListener.PauseListening = true;
            // Both listeners stay paused for the whole method, including the early returns. The
            // finally block always restores them.
            MxEditorEventsHandler.PauseListening = true;

            // This outer try exists only so the listener flags are restored on every exit path.
            try
            {
                // Map and document references are resolved on every click instead of being cached,
                // so they match the current document.
                var highwaysExt = _application.GetHighwaysToolsSharedExt();
                var mxDoc = _application.Document as IMxDocument;
                var activeView = mxDoc?.ActiveView;
                var map = mxDoc?.FocusMap;
                // Any missing piece ends the click silently. The menu coordinates are then not
                // reset.
                if (highwaysExt == null || mxDoc == null || activeView == null || map == null)
                {
                    return;
                }

                // These are screen coordinates recorded by the source geometry context menu.
                // int.MinValue means no pending position.
                int x = highwaysExt.SgSelectContextMenuX;
                int y = highwaysExt.SgSelectContextMenuY;

                // Either coordinate at int.MinValue means the menu position was never set or was
                // already consumed.
                if (x == int.MinValue || y == int.MinValue)
                {
                    return;
                }

                // Converts through the active view's display transformation, so the result is in
                // the map's coordinate system.
                var clickPoint = GetMapCoordinatesFromScreenCoordinates(x, y, activeView);
                // An empty point would match nothing, so the click is dropped.
                if (clickPoint == null || clickPoint.IsEmpty)
                {
                    return;
                }

                // Uses the document's search tolerance, so only graphics within that distance of
                // the click are found. A map that is not a graphics container yields null.
                var elements = map.IfNotNull<IMap, IGraphicsContainer>(m => m as IGraphicsContainer).IfNotNull(gc => gc.LocateElements(clickPoint, mxDoc.SearchTolerance));
                if (elements == null)
                {
                    return;
                }

                var elementIndexesToFlip = new List<int>();
                IElement element;
                // Next() returns null at the end of the enumeration.
                while ((element = elements.Next()) != null)
                {
                    // Only elements that carry a Name can be matched against the graphic tag.
                    if (!(element is IElementProperties3 elementProperties))
                    {
                        continue;
                    }

                    // The element name is read as the tag followed by an underscore suffix. Only
                    // the part before the first underscore is compared.
                    var guid = elementProperties.Name.Split('_')[0];

                    // Keeps only the graphics tagged the same way DrawLineGraphics tags source
                    // geometry lines. Labels and other graphics are skipped.
                    if (string.IsNullOrEmpty(guid) || guid.ToUpper() != "B4646DCE-D512-4C3D-82D2-837BB16CD72B".ToUpper())
                    {
                        continue;
                    }

                    // The graphic geometry is compared with each chosen centerline to find which
                    // centerline it was drawn from.
                    var clickPointRelationalOperator = element.Geometry as IRelationalOperator;
                    for (var i = 0; i < highwaysExt.SelectedCenterlines.Count; i++)
                    {
                        var centerline = highwaysExt.SelectedCenterlines[i];
                        // The stored shape is cloned before projecting, so the centerline's own
                        // shape keeps its original spatial reference.
                        var projectedLine = centerline.Shape.Clone() as IPolyline;
                        projectedLine.Project(map.SpatialReference);
                        // Uses spatial equality after projection to the map. One graphic can match
                        // several identical centerlines, and then every matching index is added.
                        if (clickPointRelationalOperator.Equals(projectedLine))
                        {
                            // Indexes into SelectedCenterlines are collected. The list must not
                            // change before the edit loop reads it.
                            elementIndexesToFlip.Add(i);
                        }
                    }
                }

                // Null signals to the finally block that the edit was abandoned.
                WorkspaceEditing workspaceEdit = null;
                var reversedIndexes = new List<int>();
                try
                {
                    workspaceEdit = new WorkspaceEditing(highwaysExt.Lrs.FeatureWorkspace as IWorkspaceEdit2);
                    // Starts an edit session and operation on the LRS feature workspace. The
                    // argument true is passed to StartEditing.
                    workspaceEdit.StartEditing(true);
                    workspaceEdit.StartEditOperation();
                    // The second constructor argument is false.
                    var centerlineRepo = new CenterlineRepository(highwaysExt.Lrs, false);
                    foreach (var index in elementIndexesToFlip)
                    {
                        // Each centerline is reversed once per collected index, so an index
                        // collected twice reverses the centerline twice and cancels out.
                        var centerline = highwaysExt.SelectedCenterlines[index];
                        var curve = centerline.Shape as ICurve;
                        // ReverseOrientation changes the curve in place. The shape is assigned
                        // back so the repository update sees it.
                        curve.ReverseOrientation();
                        reversedIndexes.Add(index);
                        centerline.Shape = curve as IGeometry;
                        centerlineRepo.Update(centerline);
                    }
                }
                catch (System.Exception ex)
                {
                    // On any exception, the operation is aborted and editing stops without
                    // saving, discarding every flip in this operation. The exception is not
                    // rethrown.
                    if (workspaceEdit != null)
                    {
                        workspaceEdit.AbortEditOperation();
                        workspaceEdit.StopEditing(false);
                        // Nulling this makes the finally block skip the save.
                        workspaceEdit = null;
                    }

                    // The in-memory shapes are reversed back so they match the stored data.
                    foreach (var reversedIndex in reversedIndexes)
                    {
                        (highwaysExt.SelectedCenterlines[reversedIndex].Shape as ICurve)?.ReverseOrientation();
                    }

                    System.Windows.Forms.MessageBox.Show(ex.Message, Resources.FlipGeometry);
                    return;
                }
                finally
                {
                    // Reached only when no exception occurred. The operation is then closed and
                    // the session saved.
                    if (workspaceEdit != null)
                    {
                        workspaceEdit.StopEditOperation();
                        workspaceEdit.StopEditing(true);
                    }
                }

                // Both tagged graphic sets, the source lines and their number labels, are cleared
                // so they can be redrawn from the updated shapes.
                map.RemoveGraphics("B4646DCE-D512-4C3D-82D2-837BB16CD72B", false);
                map.RemoveGraphics("6E3DD2C5-32BF-4CDA-9B1B-736BB0635586", false);

                // Refreshes the extension's list before redrawing, so the graphics and numbering
                // follow the flipped geometry.
                highwaysExt.UpdatedCenterlineList();
                DrawLineGraphics(highwaysExt, map);

                // Only the graphics phase is redrawn. Map layers are not refreshed here.
                activeView.PartialRefresh(esriViewDrawPhase.esriViewGraphics, null, null);
                _application.RefreshViewerWindows();
                // Reset the statusbar count update as clicks are removed in pause listening state
                _application.StatusBar.set_Message(0, string.Format(Resources.SourceGeometriesCount, highwaysExt.SelectedCenterlines.Count.ToString()));
                // Consumes the context menu position so a later click without a new right-click
                // does nothing.
                highwaysExt.SgSelectContextMenuX = int.MinValue;
                highwaysExt.SgSelectContextMenuY = int.MinValue;
            }
            finally
            {
                CenterlineEditListener.PauseListening = originalCenterlineListeningSetting;
                MxEditorEventsHandler.PauseListening = originalMxEventListeningSetting;
            }
        }

        /// <summary>
        /// Gets the map coordinates from screen coordinates.
        /// </summary>
        /// <param name="screenPointX">The screen point x.</param>
        /// <param name="screenPointY">The screen point y.</param>
        /// <param name="activeView">The active view.</param>
        /// <returns>The point in map coordinates.</returns>
        private IPoint GetMapCoordinatesFromScreenCoordinates(int screenPointX, int screenPointY, IActiveView activeView)
        {
            // ToMapPoint takes device coordinates and returns a point in the display's map units.
            return activeView.ScreenDisplay.DisplayTransformation.ToMapPoint(screenPointX, screenPointY);
        }

        /// <summary>
        /// Draws the line graphics.
        /// </summary>
        ///
        /// <param name="ext">
        /// The centerline command extension.
        /// </param>
        /// <param name="map">
        /// The map.
        /// </param>
        private static void DrawLineGraphics(IHighwaysToolsShared ext, IMap map)
        {
            // A null or empty selection draws nothing. The graphics cleared earlier stay removed.
            if (ext.SelectedCenterlines != null && ext.SelectedCenterlines.Count > 0)
            {
                var count = 0;

                foreach (var centerline in ext.SelectedCenterlines)
                {
                    // Drawn from a projected clone, so the stored centerline geometry keeps its
                    // spatial reference.
                    var cloneGeom = centerline.Shape.Clone() as IPolyline;
                    cloneGeom.Project(map.SpatialReference);

                    // Skipped lines do not take a number, so the labels stay consecutive: three
                    // lines with the second empty are numbered 1 and 2.
                    if (cloneGeom == null || cloneGeom.IsEmpty)
                    {
                        continue;
                    }

                    // We number all lines so that if multiple lines are present
                    // then the user will have an idea about the different source geometries added!
                    count++;
                    // This tag must match the one OnClick searches for and removes. Otherwise
                    // these graphics can no longer be found for flipping or clearing.
                    map.AddSourceGeometryGraphic(cloneGeom, ArcObjectsColor.RgbColorBlue, ArcObjectsColor.RgbColorBlue, "B4646DCE-D512-4C3D-82D2-837BB16CD72B");
                    // The labels use a separate tag so they can be removed independently of the
                    // line graphics.
                    map.AddTextGraphic(cloneGeom, "6E3DD2C5-32BF-4CDA-9B1B-736BB0635586", count.ToString());
                }
            }
        }

        #endregion Base Class Overrides
    }
}
