using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using ESRI.ArcGIS;
using ESRI.ArcGIS.ADF.BaseClasses;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Editor;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.UI.ExtensionMethods;
using ESRI.Solutions.RoadsAndHighways.Core;
using ESRI.Solutions.RoadsAndHighways.Core.Helpers;
using ESRI.Solutions.RoadsAndHighways.UI.ExtensionMethods;
using ESRI.Solutions.RoadsAndHighways.UI.Properties;
using NLog;

namespace ESRI.Solutions.RoadsAndHighways.UI.Tools
{
    [Guid("a0835d0b-725b-4da0-9fd7-c4dd594bf843")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("ESRI.Solutions.RoadsAndHighways.UI.Tools.IdentifyM")]
    [ComVisible(true)]
    public sealed class IdentifyM : BaseTool
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private IApplication _application;
        private IEditor _editor;
        private IPoint _position;
 
        private ISnapEnvironment _snapEnvironment;

        #region Registration
        [ComRegisterFunction]
        [ComVisible(false)]
        private static void RegisterFunction(Type registerType)
        {
            //Required for ArcGIS Component Category Registrar support
            ArcGISCategoryRegistration(registerType);
        }

        [ComUnregisterFunction]
        [ComVisible(false)]
        private static void UnregisterFunction(Type registerType)
        {
            //Required for ArcGIS Component Category Registrar support
            ArcGISCategoryUnregistration(registerType);
        }

        private static void ArcGISCategoryRegistration(Type registerType)
        {
            // The doubled braces emit literal braces, giving a key like
            // HKEY_CLASSES_ROOT\CLSID\{guid} that is used for category registration.
            var regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
            MxCommands.Register(regKey);
        }

        private static void ArcGISCategoryUnregistration(Type registerType)
        {
            var regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
            MxCommands.Unregister(regKey);
        }
        #endregion

        public IdentifyM()
        {
            m_category = "Roads and Highways";
            m_caption = Resources.IdentifyMText;
            m_message = Resources.IdentifyMText;
            m_toolTip = Resources.IdentifyMText;
            m_name = "Roads and HighwaysIdentifyM";
            m_bitmap = Resources.SelectRoute16;
        }

        #region Overridden Class Methods
        public override bool Enabled
        {
            get
            {
                if (_application == null) return false;

                return _application.IsRoadsAndHighwaysExtensionEnabled();
            }
        }

        /// <summary>
        /// Called when the tool is deactivated. Any cleanup should be performed here. This function has
        /// no arguments and a boolean return value. The return value can be used to indicate if the
        /// tool can be deactivated. Currently this return value is ignored. A possible enhancement would
        /// be to provide some way to cancel the command deactivation.
        /// </summary>
        /// <returns>A flag indicating whether the tool can be deactivated.</returns>
        /// <remarks>Required for IToolControl</remarks>
        public override bool Deactivate()
        {
            // Erases the agent drawn by the last mouse move, so no marker is left behind once the
            // tool is inactive.
            if (_position != null)
            {
                _editor.InvertAgent(_position, 0);
                _position = null;
            }

            var highwaysTools = _application.GetHighwaysToolsSharedExt();
            if (highwaysTools != null)
            {
                highwaysTools.OnIdentifyMToolDeactivated();
            }

            return true;
        }

        /// <summary>
        /// Called when the command is created. Used to initialize the command.
        /// </summary>
        /// <param name="hook">A handle to the application object</param>
        /// <remarks>Required for IToolControl</remarks>
        public override void OnCreate(object hook)
        {
            _application = hook as IApplication;
            // The tool starts disabled when there is no hook application or no active view;
            // Enabled then checks the Roads and Highways extension on every query.
            m_enabled = _application?.GetActiveView() != null;
            _editor = _application?.GetEditor();
        }

        /// <summary>
        /// Occurs when the mouse button is depressed. 
        /// </summary>
        /// <param name="Button">The mouse button</param>
        /// <param name="Shift">The state of the t/c/a</param>
        /// <param name="X">The x-coordinate</param>
        /// <param name="Y">The y-coordinate</param>
        /// <remarks>Required for IToolControl</remarks>
        public override void OnMouseDown(int Button, int Shift, int X, int Y)
        {
            try
            {
                // Only the left button (1) triggers an identify; other buttons are ignored.
                if (Button == 1)
                {
                    var mxApp = _application as IMxApplication;

                    if (mxApp?.Display == null)
                    {
                        return;
                    }

                    var mxDoc = _application.Document as IMxDocument;
                    if (mxDoc == null)
                    {
                        return;
                    }

                    var transformation = mxApp.Display.DisplayTransformation;
                    if (transformation == null)
                    {
                        return;
                    }

                    // get as point, used for project and if no snapping
                    var identifyMeasurePoint = transformation.ToMapPoint(X, Y);

                    if (identifyMeasurePoint == null)
                    {
                        return;
                    }

                    var didSnap = false;

                    IEnvelope searchEnvelope = null;
                    if (_snapEnvironment != null)
                    {
                        // SnapPoint moves the point in place when it snaps, so
                        // identifyMeasurePoint then holds the snapped location rather than the raw
                        // click.
                        didSnap = _snapEnvironment.SnapPoint(identifyMeasurePoint);
                    }

                    // did not snap build the search envelope
                    if (!didSnap)
                    {
                        // not snapped, make the identify point an envelope
                        var newParams = new tagRECT
                        {
                            left = X - mxDoc.SearchTolerancePixels,
                            top = Y - mxDoc.SearchTolerancePixels,
                            right = X + mxDoc.SearchTolerancePixels,
                            bottom = Y + mxDoc.SearchTolerancePixels
                        };

                        searchEnvelope = new EnvelopeClass();
                        // The last argument 5 is a flag value for TransformRect; the rectangle is
                        // in pixels and is turned into a map envelope that is written into
                        // searchEnvelope.
                        transformation.TransformRect(searchEnvelope, ref newParams, 5);

                        // The envelope must carry the map's spatial reference before it is
                        // projected below; without it there is nothing to project from.
                        searchEnvelope.SpatialReference = mxDoc.FocusMap.SpatialReference;
                    }

                    var highwaysTools = _application.GetHighwaysToolsSharedExt();
                    if (highwaysTools == null)
                        return;

                    if (highwaysTools.Lrs != null)
                    {
                        // get center lines
                        var centerlineGeoDs = highwaysTools.Lrs.CenterlineFeatureClass as IGeoDataset;
                        if (centerlineGeoDs != null)
                        {
                            // point is always projected to the centerline spatial reference
                            identifyMeasurePoint.Project(centerlineGeoDs.SpatialReference);

                            // if search envelope, project it too
                            if (searchEnvelope != null)
                            {
                                searchEnvelope.Project(centerlineGeoDs.SpatialReference);
                            }
                        }
                    }

                    // Measures are only queried and reported once a route has been chosen for
                    // identify; otherwise the click is ignored.
                    if (!highwaysTools.RouteIdForIdentify.IsNullOrWhiteSpace())
                    {
                        List<double> measures;
                        // A snapped click queries at the exact point; otherwise the envelope is
                        // used. searchEnvelope is non-null exactly when didSnap is false.
                        if (didSnap)
                        {
                            measures = CpQueryHelper.GetMsAtPoint(identifyMeasurePoint, highwaysTools.RouteIdForIdentify, highwaysTools);
                        }
                        else
                        {
                            measures = CpQueryHelper.GetMsAtPoint(searchEnvelope, highwaysTools.RouteIdForIdentify, highwaysTools);
                        }

                        highwaysTools.OnMeasureIdentified(new MeasureIdentifiedEventArgs(identifyMeasurePoint, measures));
                    }
                }
            }
            catch(Exception ex)
            {
                // Any failure during identify is logged and swallowed so that an exception never
                // reaches the host application from the mouse handler.
                Logger.ErrorException("IdentifyM.OnMouseDown() failed: ", ex);
            }
        }

        /// <summary>
        /// Occurs when the mouse pointer is moved. 
        /// </summary>
        /// <param name="Button">The mouse button</param>
        /// <param name="Shift">The state of the t/c/a</param>
        /// <param name="X">The x-coordinate</param>
        /// <param name="Y">The y-coordinate</param>
        /// <remarks>
        /// Uses the ISnapEnvironment.SnapPoint method to snap and the returned position is used to invert the agent.
        /// </remarks>
        public override void OnMouseMove(int Button, int Shift, int X, int Y)
        {
            if (_position != null)
            {
                // InvertAgent draws by inversion, so drawing at the old position again erases it;
                // this must happen before _position is replaced or the old agent stays on screen.
                _editor.InvertAgent(_position, 0);
            }

            if (_editor == null) return;

            _position = _editor.Display.DisplayTransformation.ToMapPoint(X, Y);
            // The snap environment is picked up here on every move, so OnMouseDown only snaps
            // after the mouse has moved at least once with an editor available.
            _snapEnvironment = _editor as ISnapEnvironment;

            _snapEnvironment?.SnapPoint(_position);

            _editor.InvertAgent(_position, 0);
        }

        /// <summary>
        /// Occurs when the Map is redrawn.
        /// </summary>
        /// <param name="hDC">The device context</param>
        /// <remarks>
        /// Checks that the input position is not null before inverting the agent.
        /// </remarks>
        public override void Refresh(int hDC)
        {
            if (_position != null)
            {
                // Redraws the agent on the device context being refreshed, so it stays visible
                // after the map redraws.
                _editor.InvertAgent(_position, hDC);
            }
        }
    #endregion
    }
}
