/*
 * Implements an ArcMap map tool that lets the user click centerlines to build a list of chosen
 * centerlines kept on the shared highways tools extension, and draws that list as numbered blue
 * graphics. The tool is enabled only while editing a versioned workspace with a persisted network
 * feature class present; when it stops being enabled, the list and the graphics are cleared. A
 * left click picks one centerline near the point, may give it a roadway id or reverse its shape,
 * and then either replaces the list or toggles that centerline in it when Shift is held. Both edit
 * listeners are paused around this work, and their prior states are restored in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ESRI.ArcGIS.ADF.BaseClasses;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Editor;
using ESRI.ArcGIS.SystemUI;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.RoadsAndHighways.Core;
using ESRI.Solutions.AdvancedLRS.UI;
using ESRI.Solutions.AdvancedLRS.UI.Extension;
using ESRI.Solutions.AdvancedLRS.UI.ExtensionMethods;
using ESRI.Solutions.RoadsAndHighways.UI.ExtensionMethods;
using ESRI.Solutions.RoadsAndHighways.UI.Extension;
using ESRI.Solutions.RoadsAndHighways.UI.Forms;
using ESRI.Solutions.RoadsAndHighways.UI.HelperClasses;
using ESRI.Solutions.RoadsAndHighways.UI.Listeners;
using ESRI.Solutions.RoadsAndHighways.UI.Properties;
using ESRI.Solutions.RoadsAndHighways.UI.Utils;

namespace ESRI.Solutions.RoadsAndHighways.UI.Tools
{
    /// <summary>
    /// COM-visible tool class; the centerline layer it finds is cached between clicks and cleared
    /// again on each OnClick.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("B7514C2F-5D31-4B77-A149-791EB20AE638")]
    [ProgId("ESRI.Solutions.RoadsAndHighways.UI.Tools.CenterlineSelectionTool")]
    [ComVisible(true)]
    public sealed class CenterlineSelectionTool : BaseTool, IDisposable
    {

        #region COM registration function(s)

        /// <summary>
        /// Runs during COM registration of the assembly so ArcMap lists the tool under its commands
        /// category.
        /// </summary>
        [ComRegisterFunction, ComVisible(false)]
        static void RegisterFunction(Type registerType)
        {
            // Required for ArcGIS Component Category Registrar support
            ArcGISCategoryRegistration(registerType);
        }

        [ComUnregisterFunction, ComVisible(false)]
        static void UnregisterFunction(Type registerType)
        {
            // Required for ArcGIS Component Category Registrar support
            ArcGISCategoryUnregistration(registerType);
        }

        private static void ArcGISCategoryRegistration(Type registerType)
        {
            // The doubled braces become literal braces, so a type GUID g yields the key
            // HKEY_CLASSES_ROOT\CLSID\{g}, which is the key that MxCommands.Register expects.
            String regKey = String.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
            MxCommands.Register(regKey);
        }
        private static void ArcGISCategoryUnregistration(Type registerType)
        {
            String regKey = String.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
            MxCommands.Unregister(regKey);
        }
        #endregion
        // required for logging
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Key of the graphics group holding the number labels, so the labels can be removed as one
        /// set without touching other map graphics.
        /// </summary>
        private const string CenterlineNumberGraphicsGroup = "6E3DD2C5-32BF-4CDA-9B1B-736BB0635586";
        /// <summary>
        /// Key of the graphics group holding the blue line graphics; it is removed alongside the
        /// number group whenever the drawing is reset.
        /// </summary>
        private const string CenterlineBufferGraphicsGroup = "B4646DCE-D512-4C3D-82D2-837BB16CD72B";
        private IApplication _application;
        /// <summary>
        /// Holds the last value returned by Enabled, so that only a change from enabled to disabled
        /// triggers the cleanup.
        /// </summary>
        private bool _priorEnabledState;
        private System.Windows.Forms.Cursor _toolCursor;
        // NOTE: not using a base centerline featurelayer as user could have a centerline.shape layer and another centerline.geometry layer
        // both visible and will need to choose what to split
        private IFeatureLayer _centerlineFeatureLayer;
        /// <summary>
        /// Filled lazily by HighwaysToolsExtension; never read directly elsewhere.
        /// </summary>
        private IHighwaysToolsShared _highwayToolsExtension;
        private RoadsAndHighwaysExtension _rhExtension;
        #region Properties

        /// <summary>
        /// If the extension is not found, the field stays null and the lookup is retried on every
        /// access.
        /// </summary>
        private IHighwaysToolsShared HighwaysToolsExtension
        {
            get
            {
                if (_highwayToolsExtension == null)
                {
                    _highwayToolsExtension = _application.GetHighwaysToolsSharedExt();
                }
                return _highwayToolsExtension;
            }
        }

        #endregion

        #region BaseTool Overrides

        /// <summary>
        /// Class constructor for Command that provides control over command text, 
        /// tool tips, etc. and defines the class Guid used for setting tool keyboard 
        /// shortcuts from the customization dialog box.
        /// </summary>
        public CenterlineSelectionTool()
        {
            m_category = "Roads and Highways";
            m_caption = Resources.ChooseCenterlinesTool;
            m_message = Resources.ChooseCenterlinesMessage;
            m_toolTip = Resources.ChooseCenterlines;
            m_name = "Roads and HighwaysChooseCenterlinesTool";
            m_bitmap = Resources.SelectCenterlines16;
            try
            {
                // The cursor is built from the embedded resource bytes inside the using block, so
                // the stream is released once the cursor exists.
                using (var ms = new MemoryStream(Resources.SelectByPolygon))
                {
                    _toolCursor = new System.Windows.Forms.Cursor(ms);
                }
            }
            catch (Exception e)
            {
                // Falls back to the shared system Arrow cursor, which Dispose takes care not to
                // dispose.
                _toolCursor = Cursors.Arrow;
                Logger.ErrorException(@"Could not initialize cursor", e);
            }
            m_cursor = _toolCursor;
            _priorEnabledState = false;
            _centerlineFeatureLayer = null;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The cursor is released only when disposing is true, while the references to the
        /// application, layer and extension are dropped in either case.
        /// </summary>
        private void Dispose(Boolean disposing)
        {
            if (disposing && _toolCursor != null)
            {
                // Cursors.Arrow is a shared system instance, so only a cursor loaded from the
                // resource is disposed.
                if (_toolCursor != Cursors.Arrow)
                    _toolCursor.Dispose();
                _toolCursor = null;
            }
            _application = null;
            _centerlineFeatureLayer = null;
            _highwayToolsExtension = null;
        }

        /// <summary>
        /// Updates the enabled state of the tool
        /// </summary>
        public override bool Enabled
        {
            // Evaluated repeatedly by the framework; the checks are chained with && so each later
            // check counts only when the earlier ones passed.
            get
            {
                // Only Enable if we are holding a proper source
                IMap map = _application.GetMap();
                bool enabled = (map != null);
                enabled = enabled && _application is IMxApplication && _application.IsRoadsAndHighwaysExtensionEnabled();
                enabled = enabled && HighwaysToolsExtension != null && HighwaysToolsExtension.PersistedNetworkFeatureClass != null;

                IEditor2 editor = _application.GetEditor();
                enabled = enabled && editor != null && editor.EditState == esriEditState.esriStateEditing;
                // Non-versioned edit sessions disable the tool even while editing.
                enabled = enabled && !(editor.EditWorkspace).IsInNonVersionedEditSessionMode(); 
                // Acts only on the transition from enabled to disabled, so the selection and
                // graphics are cleared once rather than on every poll.
                if (_priorEnabledState && !enabled && map != null)
                {
                    if (HighwaysToolsExtension != null)
                    {
                        HighwaysToolsExtension.SelectedCenterlines = new List<Centerline>();    
                    }
                    map.RemoveGraphics(CenterlineNumberGraphicsGroup, false);
                    map.RemoveGraphics(CenterlineBufferGraphicsGroup, true);
                }
                _priorEnabledState = enabled;
                return enabled;
            }
        }

        /// <summary>
        /// Occurs when this tool is created
        /// </summary>
        /// <param name="hook">Instance of the application</param>
        public override void OnCreate(Object hook)
        {
            // m_enabled is true only when the hook is the ArcMap application.
            _application = hook as IApplication;
            m_enabled = hook is IMxApplication;
            // remove any group graphics that were possibly not removed
            IMap map = _application.GetMap();
            // Uses the same group keys as drawing does, so graphics left behind by an earlier
            // session are removed.
            map.RemoveGraphics(CenterlineBufferGraphicsGroup, true);
            map.RemoveGraphics(CenterlineNumberGraphicsGroup, true);
        }

        /// <summary>
        /// Shows the context menu of this tool
        /// </summary>
        public override bool OnContextMenu(Int32 X, Int32 Y)
        {
            // Records the right-click screen position on the shared extension before the menu is
            // shown.
            IHighwaysToolsShared highwayToolExtension = _application.GetHighwaysToolsSharedExt();
            highwayToolExtension.SgSelectContextMenuX = X;
            highwayToolExtension.SgSelectContextMenuY = Y;

            createContextMenu(_application);
            return true;
        }

        /// <summary>
        /// Occurs when this tool is clicked
        /// </summary>
        public override void OnClick()
        {
            // Look up the centerline layer and check it is visible.
            if (HighwaysToolsExtension == null)
            {
                return;
            }

            // Reset so that the layer is looked up again on each activation, which picks up a
            // changed LRS or layer list.
            _centerlineFeatureLayer = null;

            // The prior pause states are saved and restored instead of being forced to false, so
            // an outer caller's pause survives.
            var priorStateCenterlineEditsHandler = CenterlineEditListener.PauseListening;
            var priorStateLrsEditsHandler = MxEditorEventsHandler.PauseListening;
            CenterlineEditListener.PauseListening = true;
            MxEditorEventsHandler.PauseListening = true;
            try
            {
                getCenterlineFeatureLayer();
                if (_centerlineFeatureLayer == null || !_centerlineFeatureLayer.Visible)
                {
                    MessageBox.Show(Resources.ChooseCenterlineRequiresVisibleCenterlineLayer, @"Roads and Highways", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
            }
            finally
            {
                CenterlineEditListener.PauseListening = priorStateCenterlineEditsHandler;
                MxEditorEventsHandler.PauseListening = priorStateLrsEditsHandler;
            }
        }

        /// <summary>
        /// Handles mouse up events
        /// </summary>
        /// <param name="Button">Which mouse button</param>
        /// <param name="Shift">What state is the shift key</param>
        /// <param name="X">X coordinate of the mouse position</param>
        /// <param name="Y">Y coordinate of the mouse position</param>
        public override void OnMouseUp(Int32 Button, Int32 Shift, Int32 X, Int32 Y)
        {
            // Check button 1 is clicked
            if (Button != 1 || HighwaysToolsExtension == null)
            {
                return;
            }

            IMxDocument mxDocument = _application.Document as IMxDocument;
            if (mxDocument == null)
            {
                return;
            }

            var priorStateCenterlineEditsHandler = CenterlineEditListener.PauseListening;
            CenterlineEditListener.PauseListening = true;
            var priorStateLrsEditsHandler = MxEditorEventsHandler.PauseListening;
            MxEditorEventsHandler.PauseListening = true;
            try
            {
                // Reuses the layer found by OnClick or by an earlier click; the lookup runs only
                // when none is cached.
                if (_centerlineFeatureLayer == null)
                {
                    getCenterlineFeatureLayer();
                }

                if (_centerlineFeatureLayer == null || !_centerlineFeatureLayer.Visible)
                {
                    MessageBox.Show(Resources.ChooseCenterlineRequiresVisibleCenterlineLayer, @"Roads and Highways", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
                
                // determine the map we are working with, has to be the same as the start
                IMap map = mxDocument.FocusMap;
                IActiveView activeView = mxDocument.ActiveView;
                // An empty full extent means nothing is drawn, so there is nothing to hit.
                if (map == null || activeView == null || activeView.FullExtent.IsEmpty)
                {
                    return;
                }

                // Converts the pixel to a map point and buffers it by the document's search
                // tolerance; its envelope then becomes the hit box, for example a 10 by 10 square
                // centered on the click when the tolerance is 5.
                IGeometry buffer = ((ITopologicalOperator)((IMxApplication)_application).Display.DisplayTransformation.ToMapPoint(X, Y)).Buffer(mxDocument.SearchTolerance);
                buffer.SpatialReference = map.SpatialReference;

                // Keys are compared by equality later, so a combination such as Ctrl+Shift matches
                // neither Shift test and simply replaces the list.
                Keys modifierKeys = Control.ModifierKeys;
                var selectedFeatures = UtilsSelection.SelectMutipleFromFeatLayers(new List<IFeatureLayer> { _centerlineFeatureLayer }, buffer.Envelope);
                List<Centerline> centerlines = new List<Centerline>();
                IFeature selectedCenterLine = null;
                // One hit is used directly and several hits open a chooser dialog; zero hits leave
                // this null, so the list becomes empty on a plain click or stays unchanged on a
                // Shift click.
                if (selectedFeatures.Count == 1)
                {
                    selectedCenterLine = selectedFeatures[0];
                }
                else if (selectedFeatures.Count > 1)
                {
                    var selectCenterlineForm = new SelectCenterlineForm(new SplitCenterlineImpl(_application), _application, SelectCenterlineHelper.GetCenterlineCandidates(_centerlineFeatureLayer, selectedFeatures), SelectCenterlineForm.SelectedFeatureType.Centerline);
                    if (selectCenterlineForm.ShowDialog(new Win32WindowWrapper(new IntPtr(_application.hWnd))) == DialogResult.OK)
                    {
                        var selectedOID = new int?(selectCenterlineForm.SelectedOID.Value);
                        if (selectedOID != null)
                        {
                            // Maps the OID chosen in the dialog back to one of the hit features;
                            // the result is null if no hit matches.
                            selectedCenterLine = selectedFeatures.Find(f => f.OID == selectedOID.Value);
                        }
                    }
                }

                if (selectedCenterLine != null)
                {
                    // Shapes with curved segments are rejected before any edit is made.
                    if ((selectedCenterLine as ESRI.ArcGIS.Geodatabase.IFeature).Shape.HasNonLinearSegments())
                    {
                        MessageBox.Show(Resources.NonLinearSegment, @"Roads and Highways", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return;
                    }

                    bool saveChanges = false;
                    CenterlineRepository centerlineRepository = new CenterlineRepository(HighwaysToolsExtension.Lrs, false);
                    Centerline centerline = centerlineRepository.GetSingleByObjectId(selectedCenterLine.OID);
                    // A centerline without a roadway id gets a new GUID, which then has to be
                    // saved.
                    if (!centerline.RoadwayId.HasValue)
                    {
                        centerline.RoadwayId = Guid.NewGuid();
                        saveChanges = true;
                    }

                    // did user hold down the reverse geometry key
                    if (modifierKeys == Keys.Alt || modifierKeys == (Keys.Shift | Keys.Alt))
                    {
                        IGeometry shape = selectedCenterLine.ShapeCopy;
                        (shape as ICurve).ReverseOrientation();
                        centerline.Shape = shape;
                        saveChanges = true;
                    }

                    // When editing, the update is wrapped in one labeled edit operation. With no
                    // editor, the changes stay only on the in-memory record that is added to the
                    // list.
                    if (saveChanges)
                    {
                        var editor = _application.GetEditor();
                        if (editor != null)
                        {
                            if (editor.EditState != esriEditState.esriStateNotEditing)
                            {
                                editor.StartOperation();
                            }
                            centerlineRepository.Update(centerline);
                            if (editor.EditState != esriEditState.esriStateNotEditing)
                            {
                                editor.StopOperation(Resources.ModifyCenterline);
                            }
                        }
                    }

                    // Added whether or not anything was saved.
                    centerlines.Add(centerline);
                }
                
                // Shift toggles membership by ObjectId: with a list [7, 9], a Shift click on 9
                // gives [7], and a Shift click on 12 gives [7, 12]. Any other key state replaces
                // the whole list.
                if (modifierKeys == Keys.Shift || modifierKeys == (Keys.Shift | Keys.Alt))
                {
                    // Separate geometry that are already existing and ones that are not
                    List<Centerline> addGeometry = new List<Centerline>();
                    List<Centerline> removeGeometry = new List<Centerline>();
                    foreach (var f in centerlines)
                    {
                        if (isCenterlineInList(f, HighwaysToolsExtension.SelectedCenterlines))
                        {
                            removeGeometry.Add(f);
                        }
                        else
                        {
                            addGeometry.Add(f);
                        }
                    }
                    foreach (var f in removeGeometry)
                    {
                        removeCenterlineFromList(f, HighwaysToolsExtension.SelectedCenterlines);
                    }
                    // The list is created when it is still null, so a Shift click on empty space
                    // leaves an empty list rather than a null one.
                    if (HighwaysToolsExtension.SelectedCenterlines == null)
                    {
                        HighwaysToolsExtension.SelectedCenterlines = new List<Centerline>();
                    }
                    foreach (var f in addGeometry)
                    {
                        HighwaysToolsExtension.SelectedCenterlines.Add(f);
                    }
                    // Called only after the list was changed in place; the replace branch assigns
                    // the property instead.
                    HighwaysToolsExtension.UpdatedCenterlineList();
                    
                }
                else
                {
                    HighwaysToolsExtension.SelectedCenterlines = centerlines;
                }

                // Update graphics after successful update
                map.RemoveGraphics(CenterlineNumberGraphicsGroup, true);
                map.RemoveGraphics(CenterlineBufferGraphicsGroup, true);
                
                drawLineGraphics(HighwaysToolsExtension, map);

                activeView.PartialRefresh(esriViewDrawPhase.esriViewGraphics, null, null);
                // SelectedCenterlines is non-null here, because both branches either assign a list
                // or create one.
                _application.StatusBar.set_Message(0, string.Format(Resources.CenterlineChosenCount, HighwaysToolsExtension.SelectedCenterlines.Count.ToString()));

                _application.RefreshViewerWindows();
            }
            finally
            {
                CenterlineEditListener.PauseListening = priorStateCenterlineEditsHandler;
                MxEditorEventsHandler.PauseListening = priorStateLrsEditsHandler;
            }
        }

        #endregion

        /// <summary>
        /// Shows the selected center lines in the map
        /// </summary>        
        private static void drawLineGraphics(IHighwaysToolsShared ext, IMap map)
        {
            // Labels count only the shapes actually drawn, in list order: for three centerlines
            // where the second is empty, the labels are 1 and 2.
            if (ext.SelectedCenterlines != null && ext.SelectedCenterlines.Count > 0)
            {
                int graphicNumber = 0;
                foreach (var centerline in ext.SelectedCenterlines)
                {
                    // make a copy, so we do not modify the source
                    // we do not want to keep changing the selected centerline, changes should only be made in catalog
                    // if there is an issue with the centerline we should exception it out and force fix in catalog
                    var shape = centerline.Shape.Clone() as IPolyline;                    
                    // Projected into the map's spatial reference so the graphics line up with the
                    // displayed data.
                    shape.Project(map.SpatialReference);
                    if (shape != null && !shape.IsEmpty)
                    {
                        graphicNumber++;
                        map.AddSourceGeometryGraphic(shape,
                            ArcObjectsColor.RgbColorBlue,
                            ArcObjectsColor.RgbColorBlue,
                            CenterlineBufferGraphicsGroup);
                        map.AddTextGraphic(shape, CenterlineNumberGraphicsGroup, graphicNumber.ToString(), 0d, 0d);
                    }
                }
            }
        }

        /// <summary>
        /// Removes the first entry with the same ObjectId and reports whether one was found; a null
        /// list counts as not found.
        /// </summary>
        private static bool removeCenterlineFromList(Centerline featureShape, List<Centerline> sourceGeometries)
        {
            if (sourceGeometries == null)
            {
                return false;
            }
            int index = sourceGeometries.FindIndex(obj => obj.ObjectId == featureShape.ObjectId);

            if (index >= 0)
            {
                sourceGeometries.RemoveAt(index);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Matches by ObjectId rather than by reference, so a freshly loaded record is found among
        /// the entries already in the list.
        /// </summary>
        private static bool isCenterlineInList(Centerline centerline, List<Centerline> centerlines)
        {
            if (centerlines == null)
            {
                return false;
            }
            else
            {
                return centerlines.FindIndex(obj => obj.ObjectId == centerline.ObjectId) >= 0;
            }
        }
        /// <summary>
        /// Builds a shortcut menu with a single command and pops it up at the current mouse screen
        /// position, not at the X and Y passed to OnContextMenu.
        /// </summary>
        private void createContextMenu(IApplication application)
        {

            // Create a new shortcut menu
            ICommandBar cmdBar = application.Document.CommandBars.Create("TemporaryContextMenu", esriCmdBarType.esriCmdBarTypeShortcutMenu);

            // Required Parameter for the Add Method
            object missingValue = Type.Missing;

            // Setup the UID to be the flip command
            UID commandBarUID = new UID();
            // The command is identified by its ProgID, with SubType 0.
            commandBarUID.Value = "ESRI.Solutions.RoadsAndHighways.UI.Tools.FlipSelectedSourceGeometryCmd";
            commandBarUID.SubType = 0;

            // Add the custom tool to the command bar
            cmdBar.Add(commandBarUID, ref missingValue);

            // Display the menu
            var mousePosition = Control.MousePosition;
            cmdBar.Popup(mousePosition.X, mousePosition.Y);

        }

        /// <summary>
        /// Finds the centerline feature layer of the selected LRS
        /// </summary>   
        private void getCenterlineFeatureLayer()
        {
            // The Roads and Highways extension is fetched once and then cached.
            if (_rhExtension == null)
            {
                _rhExtension = _application.GetRoadsAndHighwaysExtension();
            }

            List<LrsFeatureLayer> lyrs = null;
            if (_rhExtension != null)
            {
                lyrs = _rhExtension.MxDocumentEventsHandler.LrsLayers;
            }

            if (lyrs == null || lyrs.Count == 0)
            {
                return;
            }

            // The first layer that matches all four tests wins: the centerline entity type, the
            // same workspace, the same LRS id, and the same feature class name ignoring case. If
            // none matches, the field stays null and the caller shows a message.
            foreach (LrsFeatureLayer lyr in lyrs)
            {
                // make sure we choose the centerline layer for selected lrs
                if (lyr.EntityType == LrsEntityType.Centerline
                    && ((IDataset)lyr.FeatureLayer.FeatureClass).Workspace == HighwaysToolsExtension.Lrs.FeatureWorkspace as IWorkspace
                    && lyr.Lrs.LrsId == HighwaysToolsExtension.Lrs.LrsId
                    && String.Equals(((IDataset)lyr.FeatureLayer.FeatureClass).Name, ((IDataset)HighwaysToolsExtension.Lrs.CenterlineFeatureClass).Name, StringComparison.InvariantCultureIgnoreCase))
                {
                    _centerlineFeatureLayer = lyr.FeatureLayer;
                    return;
                }
            }
        }
    }
}
