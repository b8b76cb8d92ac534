/*
 * Lets the user drag a rectangle, or just click, on the ArcMap display and hands the resulting map
 * extent to the Roads and Highways extension as a route lock selection change. On mouse down, one
 * rubber-band feedback is started on the active view and one on each viewer window's screen
 * display. Mouse moves stretch all of them to the same map point, and mouse up stops them and
 * builds the envelope, replacing a degenerate one with a search-tolerance box around the click. It
 * then raises the extension's event and releases the feedbacks. A non-null _envelopeFeedback marks
 * a drag in progress and gates the move and up handlers.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Collections.Generic;
using ESRI.ArcGIS.ADF.BaseClasses;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.UI.ExtensionMethods;
using ESRI.Solutions.RoadsAndHighways.UI.Extension;
using ESRI.Solutions.RoadsAndHighways.UI.ExtensionMethods;

namespace ESRI.Solutions.RoadsAndHighways.UI.Tools
{
    /// <summary>
    /// A select route lock tool
    /// </summary>
    [Guid("01F2226E-8889-4339-9F8D-FA2D0B5AF69B")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("ESRI.Solutions.RoadsAndHighways.UI.Tools.SelectRouteLockTool")]
    [System.Runtime.InteropServices.ComVisible(true)]
    public sealed class SelectRouteLockTool : BaseTool, IDisposable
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
            // The doubled braces in the format string produce literal braces, so the key ends in
            // the GUID wrapped in curly braces as CLSID subkeys are written.
            string regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
            MxCommands.Register(regKey);
        }
        private static void ArcGISCategoryUnregistration(Type registerType)
        {
            string regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
            MxCommands.Unregister(regKey);
        }

        #endregion

        #region Member variables
        /// <summary>
        /// Holds either the cursor loaded from the embedded resource or the shared Cursors.Arrow
        /// fallback; Dispose relies on telling these apart.
        /// </summary>
        private Cursor _toolCursor = null;
        private IApplication _application = null;
        private INewEnvelopeFeedback _envelopeFeedback = null;
        /// <summary>
        /// One feedback per viewer window, recreated on every mouse down and released on mouse up
        /// so the drag rectangle also shows in those windows.
        /// </summary>
        private List<INewEnvelopeFeedback> _envelopFeedbackViewWins = null;
        #endregion Member variables

        public SelectRouteLockTool()
        {
            // Set the core tool properties
            m_category = "Roads and Highways";
            m_caption = Properties.Resources.SelectRouteLock;
            m_message = Properties.Resources.SelectRouteLockToolMessage;
            m_toolTip = Properties.Resources.SelectRouteLock;
            m_name = "Roads and HighwaysSelectRouteLock";
            m_bitmap = Properties.Resources.Lock_Route_Tool_16;
            
            try
            {
                // The cursor is read from the resource bytes inside the using block; if that
                // fails, the catch below falls back to the standard arrow so the tool still has a
                // cursor.
                using (MemoryStream stream = new MemoryStream(ESRI.Solutions.RoadsAndHighways.UI.Properties.Resources.SelectByPolygon))
                {
                    _toolCursor = new Cursor(stream);
                }
            }
            catch (Exception)
            {
                _toolCursor = Cursors.Arrow;
            }
            
            m_cursor = _toolCursor;
        }
        #region members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_toolCursor != null)
                {
                    // Cursors.Arrow is a shared system cursor, so only a cursor this tool created
                    // itself is disposed.
                    if (_toolCursor != Cursors.Arrow)
                        _toolCursor.Dispose();
                    _toolCursor = null;
                }
            }
            // These COM releases run whether or not disposing is true, since they are not managed
            // resources.
            _application = null;

            if (_envelopFeedbackViewWins != null)
            {
                foreach (INewEnvelopeFeedback envw in _envelopFeedbackViewWins)
                {
                    envw.ReleaseComObject();
                }
                _envelopFeedbackViewWins = null;
            }

            if (_envelopeFeedback != null)
            {
                _envelopeFeedback.ReleaseComObject();
                _envelopeFeedback = null;
            }
        }
        #endregion members

        public override bool Enabled
        {
            get
            {
                // Stays disabled until OnCreate has supplied the application and the Roads and
                // Highways extension reports itself enabled.
                if ((_application == null) || (!_application.IsRoadsAndHighwaysExtensionEnabled()))
                {
                    return false;
                }
                return true;
            }
        }

        public override void OnCreate(object hook)
        {
            _application = hook as IApplication;

            //Disable if it is not ArcMap
            m_enabled = hook is IMxApplication;
        }

        public override void OnMouseDown(int Button, int Shift, int X, int Y)
        {
            if (Button != 1)
            {
                return; // Only left-button supported
            }
            
            IMxDocument mxDocument = (_application.Document as IMxDocument);
            if (mxDocument == null)
            {
                return;
            }

            IActiveView activeView = mxDocument.ActiveView;
            if (activeView == null)
            {
                return;
            }

            // The click is converted from pixels to map coordinates once, and this same start
            // point anchors every feedback below.
            IPoint mouseDownPoint = (_application as IMxApplication).Display.DisplayTransformation.ToMapPoint(X, Y);
            if (mouseDownPoint == null)
            {
                return;
            }

            // Assigning this field starts the drag; OnMouseMove and OnMouseUp do nothing while it
            // is null.
            _envelopeFeedback = new NewEnvelopeFeedbackClass();
            _envelopeFeedback.Display = activeView.ScreenDisplay;
            _envelopeFeedback.Start(mouseDownPoint);
            
            _envelopFeedbackViewWins = new List<INewEnvelopeFeedback>();
            foreach (IScreenDisplay scrDisp in _application.ScreenDisplaysOfViewWindows())
            {
                _envelopFeedbackViewWins.Add(new NewEnvelopeFeedbackClass() { Display = scrDisp });
            }
            foreach (INewEnvelopeFeedback envw in _envelopFeedbackViewWins)
            {
                envw.Start(mouseDownPoint);
            }
        }

        public override void OnMouseMove(int Button, int Shift, int X, int Y)
        {
            if (Button != 1)
            {
                return; // Only left-button supported
            }
            if (_envelopeFeedback == null)
            {
                return; // Must have currently-active drag
            }
            
            IActiveView activeView = _application.GetActiveView();
            if (activeView == null)
            {
                return;
            }

            // Every feedback is moved to the same map point, so the rectangles in the main view
            // and in the viewer windows stay identical.
            IPoint mouseCurrPoint = (_application as IMxApplication).Display.DisplayTransformation.ToMapPoint(X, Y);
            _envelopeFeedback.MoveTo(mouseCurrPoint);

            foreach (INewEnvelopeFeedback envw in _envelopFeedbackViewWins)
            {
                envw.MoveTo(mouseCurrPoint);
            }
        }

        public override void OnMouseUp(int Button, int Shift, int X, int Y)
        {
            if (Button != 1)
            {
                return; // Only left-button supported
            }
            if (_envelopeFeedback == null)
            {
                return; // Must have currently-active drag
            }
            
            // Stop returns the envelope spanned by the drag. The feedback is released and cleared
            // right away, so later moves are ignored even if the checks below return early.
            IEnvelope env = _envelopeFeedback.Stop();
            _envelopeFeedback.ReleaseComObject();
            _envelopeFeedback = null;

            IMxDocument mxDocument = (_application.Document as IMxDocument);
            if (mxDocument == null)
            {
                return;
            }

            IMap map = mxDocument.FocusMap;
            IActiveView activeView = mxDocument.ActiveView;
            // No event is raised when there is no focus map or active view, or when the view's
            // full extent is empty.
            if ((map == null) || (activeView == null) || (activeView.FullExtent.IsEmpty))
            {
                return;
            }

            // The Envelope could be empty due to Mouse Proximity (Mouse Down and Mouse Up exact same location)
            if ((env == null) || (env.IsEmpty) || (env.Width <= 0.0) || (env.Height <= 0.0))
            {
                // A click, or a drag too small to span an area, becomes a square of
                // search-tolerance pixels around the release point. For example, X=100, Y=50 and a
                // tolerance of 3 give left 97, top 47, right 103, bottom 53.
                tagRECT rect;
                rect.left = X - mxDocument.SearchTolerancePixels;
                rect.top = Y - mxDocument.SearchTolerancePixels;
                rect.right = X + mxDocument.SearchTolerancePixels;
                rect.bottom = Y + mxDocument.SearchTolerancePixels;
                env = new EnvelopeClass();
                // Combining the position and to-map flags converts the pixel rectangle into map
                // coordinates, writing the result into env.
                activeView.ScreenDisplay.DisplayTransformation.TransformRect(env, ref rect,
                    (int)(esriDisplayTransformationEnum.esriTransformPosition | esriDisplayTransformationEnum.esriTransformToMap));
                // Must set map coordinate system so searches work properly
                env.SpatialReference = map.SpatialReference;
            }

            // Fire routeLockSelectionChanged event
            HighwayDataManagementExtension ext = _application.GetHighwaysToolsSharedExt() as HighwayDataManagementExtension;
            if (ext != null)
            {
                // The envelope, either dragged or built from a click, is passed to the extension,
                // which raises its route lock selection event with it.
                ext.OnRouteLockSelectionChanged(new RouteLockSelectionChangedEventArgs(env));
            }           

            // Redraws the viewer windows so the cleared feedback rectangles disappear there too.
            _application.RefreshViewerWindows();

            //Release 
            foreach (INewEnvelopeFeedback envw in _envelopFeedbackViewWins)
            {
                envw.ReleaseComObject();
            }
            // Emptying the list after releasing each feedback keeps released COM objects from
            // being touched again; the next mouse down creates a new list.
            _envelopFeedbackViewWins.Clear();
        }
    }
}
