using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ESRI.ArcGIS.ADF.BaseClasses;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Editor;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.UI;
using ESRI.Solutions.AdvancedLRS.UI.ExtensionMethods;
using ESRI.Solutions.RoadsAndHighways.Core;
using ESRI.Solutions.RoadsAndHighways.UI.ExtensionMethods;
using ESRI.Solutions.RoadsAndHighways.UI.HelperClasses;
using ESRI.Solutions.RoadsAndHighways.UI.Utils;

namespace ESRI.Solutions.RoadsAndHighways.UI.Tools
{
    /// <summary>
    /// A tool to change the location of a CalibrationPoint
    /// </summary>
    [Guid("2E845924-3438-4DA4-A442-17E1540EB517")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("ESRI.Solutions.RoadsAndHighways.UI.Tools.EditCalibrationPointTool")]
    [ComVisible(true)]
    public sealed class EditCalibrationPointTool : BaseTool
    {
        #region COM Registration Function(s)
        [ComRegisterFunction()]
        [ComVisible(false)]
        static void RegisterFunction(Type registerType)
        {
            // Required for ArcGIS Component Category Registrar support
            ArcGISCategoryRegistration(registerType);
        }

        [ComUnregisterFunction()]
        [ComVisible(false)]
        static void UnregisterFunction(Type registerType)
        {
            // Required for ArcGIS Component Category Registrar support
            ArcGISCategoryUnregistration(registerType);
        }

        private static void ArcGISCategoryRegistration(Type registerType)
        {
            string regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
            MxCommands.Register(regKey);
        }
        private static void ArcGISCategoryUnregistration(Type registerType)
        {
            string regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
            MxCommands.Unregister(regKey);
        }

        #endregion

        #region Member Variables
        /// <summary>
        /// Tags the highlight graphic so it can be removed later without touching other graphics on
        /// the map.
        /// </summary>
        private const string EditCalibrationPointGraphicsId = "9BA0F58E-01D1-4DB0-A55D-7DCDBD9266B2";

        private IApplication _application = null;
        private IEditor2 _editor = null;
        private IPoint _snapPosition = null;

        private CalibrationPoint _selectedCp = null;
        private IHighwaysToolsShared _ext = null;
        private EditCalibrationPointImpl _ecpi = null;
        private Forms.EditCalibrationPointForm _editCalibrationPointForm = null;
        #endregion Member Variables

        public EditCalibrationPointTool()
        {
            // Set the core tool properties
            m_category = "Roads and Highways";
            m_caption = Properties.Resources.EditCalibrationPoint;
            m_message = Properties.Resources.EditCalibrationPointMessage;
            m_toolTip = Properties.Resources.EditCalibrationPoint;
            m_name = "Roads and HighwaysEditCalibrationPointTool";
            m_bitmap = Properties.Resources.CalPntsChangeLocation16;

            m_cursor = Cursors.Cross;
            _snapPosition = null;
            _selectedCp = null;
            _editCalibrationPointForm = null;
        }

        private IHighwaysToolsShared RHExtension
        {
            get
            {
                // Fetched lazily and cached; stays null until OnCreate has supplied the
                // application.
                if ((_ext == null) && (_application != null))
                {
                    _ext = _application.GetHighwaysToolsSharedExt();
                }
                return _ext;
            }
        }

        #region Overridden class methods

        public override bool Enabled
        {
            get
            {
                return CommandUtils.CanEnableEditingTool(_application, RHExtension);
            }
        }

        public override void OnCreate(object hook)
        {
            _application = hook as IApplication;

            // Get the editor from the application
            _editor = _application.GetEditor();
            _ext = _application.GetHighwaysToolsSharedExt();

            //Disable if it is not ArcMap
            m_enabled = hook is IMxApplication;
            _ecpi = new EditCalibrationPointImpl(_application);
        }

        /// <summary>
        /// Occurs when this tool is clicked.
        /// </summary>
        public override void OnClick()
        {
            var fl = EditCalibrationPointImpl.GetCalibrationPointFeatureLayer(RHExtension, _application);
            if (fl == null)
            {
                MessageBox.Show(Properties.Resources.NoCalibrationPointLayerInTOC, "Roads and Highways", MessageBoxButtons.OK,
                                MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
            }
        }

        /// <summary>
        /// Occurs when this tool is deactivated.
        /// </summary>
        public override bool Deactivate()
        {
            // clear the snap position from the last update
            if (_snapPosition != null)
                _editor.InvertAgent(_snapPosition, 0);
            // Cleared so Refresh and the next mouse move do not invert a point that is no longer
            // drawn.
            _snapPosition = null;

            return true; // OK to deactivate
        }

        /// <summary>
        /// Occurs when the mouse moves over the associated control.
        /// </summary>
        /// <param name="Button">The Button.</param>
        /// <param name="Shift">The Shift.</param>
        /// <param name="X">The X.</param>
        /// <param name="Y">The Y.</param>
        public override void OnMouseMove(int Button, int Shift, int X, int Y)
        {
            // toggle the snap position. 
            // Invert and transform raw X,Y to the map point.
            if (_snapPosition != null)
                _editor.InvertAgent(_snapPosition, 0);
            // InvertAgent draws by inverting, so the previous call erases the old agent. That
            // erase must happen before _snapPosition is replaced, or a stale agent stays on
            // screen.
            _snapPosition = _editor.Display.DisplayTransformation.ToMapPoint(X, Y);

            // snap
            ISnapEnvironment snapEnv = _editor as ISnapEnvironment;
            // SnapPoint moves _snapPosition onto the snapped location in place, so the agent is
            // drawn where the edit would snap.
            snapEnv.SnapPoint(_snapPosition);
            // invert to draw
            _editor.InvertAgent(_snapPosition, 0);
        }
        /// <summary>
        /// Occurs when the mouse button is released over the associated control.
        /// </summary>
        /// <param name="button">The button.</param>
        /// <param name="shift">The shift.</param>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        public override void OnMouseUp(int button, int shift, int x, int y)
        {
            if (button != 1)
            {
                return;   // Only respond to left-click
            }
            // Make sure there is a Calibrationpoint FeatureLayer in the TOC
            var calibrationPointFeatureLayer =
                EditCalibrationPointImpl.GetCalibrationPointFeatureLayer(RHExtension, _application);
            if (calibrationPointFeatureLayer == null)
            {
                MessageBox.Show(Properties.Resources.NoCalibrationPointLayerInTOC, "Roads and Highways", MessageBoxButtons.OK,
                                MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                return;
            }

            var calibrationPointRepository = _ext.GetCalibrationPointRepository();
            Network network;
            IFeature route;
            string routeIdFieldName;
            NetworkRoute adjacentRoute;
            // route comes back null when nothing is found within the search tolerance. _selectedCp
            // is overwritten on every left-click because it is an out argument.
            _ecpi.SelectRoute(_application, RHExtension.Lrs, RHExtension.Network.NetworkId, calibrationPointFeatureLayer,
                           x, y, RHExtension.MxdSearchTolerance,
                           calibrationPointRepository, out network, out route, out _selectedCp, out adjacentRoute, out routeIdFieldName);
            if (route == null)
            {
                _application.StatusBar.Message[0] = Properties.Resources.NoRouteFound;
                return; // No line found
            }

            // Open the form, or reuse it if it is already open
            if ((_editCalibrationPointForm == null) || (_editCalibrationPointForm.IsDisposed))
            {
                _editCalibrationPointForm = new Forms.EditCalibrationPointForm(_application, network, adjacentRoute, routeIdFieldName, route.Shape as IPoint, false);
                // The form is given the route id of the selected calibration point.
                _editCalibrationPointForm.RouteIdText = _selectedCp.RouteId;
                _editCalibrationPointForm.FormClosed += EditCalibrationPointForm_FormClosed;
                // The ArcMap main window owns the modeless form, so the form stays above it.
                _editCalibrationPointForm.Show(new Win32WindowWrapper((IntPtr)_application.hWnd));
            }
            else
            {
                _editCalibrationPointForm.Init(network, adjacentRoute, routeIdFieldName, route.Shape as IPoint);
                _editCalibrationPointForm.RouteIdText = _selectedCp.RouteId;
                _editCalibrationPointForm.Focus();
            }

            var map = _application.GetMap();
            // The old highlight is removed first, so only the current point stays violet.
            map.RemoveGraphics(EditCalibrationPointGraphicsId, true);
            map.AddGraphic(route.Shape, ArcObjectsColor.RgbColorViolet, ArcObjectsColor.RgbColorViolet, EditCalibrationPointGraphicsId, false);
            _application.GetActiveView().PartialRefresh(esriViewDrawPhase.esriViewGraphics, null, null);

            _application.RefreshViewerWindows();

            // Reset current tool, so user sees that the operation is completed
            _application.CurrentTool = null;
        }


        /// <summary>
        /// Runs once per form. The handler is detached so a closed form holds no reference to this
        /// tool.
        /// </summary>
        private void EditCalibrationPointForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            var ourSource = sender as Forms.EditCalibrationPointForm;
            if (ourSource != null)
            {
                // remove event handler
                ourSource.FormClosed -= EditCalibrationPointForm_FormClosed;
                // The calibration point is saved only when the form closes with OK. Any other
                // close discards the edits.
                if (ourSource.DialogResult == DialogResult.OK)
                {
// ReSharper disable once InconsistentNaming
                    bool UpdateSuccessful = _ecpi.UpdateCalibrationPoint(RHExtension, _editor, _selectedCp, ourSource.NetworkId, ourSource.RouteIdText, ourSource.Measure,
                                                       ourSource.FromDate, ourSource.ToDate, ourSource.RecalibrateDownstream);
                    if (UpdateSuccessful)
                    {
                        IActiveView activeView = _application.GetActiveView();
                        if (activeView != null)
                        {
                            activeView.PartialRefresh(esriViewDrawPhase.esriViewGeography, null, null);
                        }
                    }
                }
                // Nulled so the next click builds a new form.
                _editCalibrationPointForm = null;
            }
            // The highlight is removed whether or not an update was made.
            _application.GetMap().RemoveGraphics(EditCalibrationPointGraphicsId, true);
        }

        /// <summary>
        /// Occurs when this tool is refreshed.
        /// </summary>
        /// <param name="hDC">The hDC.</param>
        public override void Refresh(int hDC)
        {
            // the snap position may be null from the last refresh, 
            // so always check to make sure there is a position to evaluate
            if (_snapPosition != null)
                _editor.InvertAgent(_snapPosition, hDC);
        }

        #endregion
    }
}
