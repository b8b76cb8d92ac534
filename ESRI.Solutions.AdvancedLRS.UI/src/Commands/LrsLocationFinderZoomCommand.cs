/*
 * Moves the focus map's view to the first geometry of the document's context item set. OnClick,
 * which Execute also calls, takes that geometry and calls ZoomToGeometry with a ratio of 0.005.
 * ZoomToGeometry first picks a focus point, then either zooms to a small fraction of the full
 * extent or just pans the current extent. In both cases it falls back to the geometry's enlarged
 * envelope when the view would not contain the geometry. The view is refreshed at the end, and
 * errors during the click are swallowed.
 */
using System;
using System.Runtime.InteropServices;

using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.SystemUI;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.UI.Properties;

namespace ESRI.Solutions.AdvancedLRS.UI.Commands
{
    /// <summary>
    /// A command that allows a user to zoom to a route location event using the
    /// current selected set.
    /// </summary>
    [Guid("DBC89D6B-7CF0-4C79-B2C6-D62184E3AF10")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("ESRI.Solutions.AdvancedLRS.UI.LrsLocationFinderZoomCommand")]
    [ComVisible(true)]
    public sealed class LrsLocationFinderZoomCommand : ESRI.ArcGIS.ADF.BaseClasses.BaseCommand, ICommandItem
    {
        /// <summary>
        /// Set in OnCreate; if it is null, OnClick fails inside its try block without any message.
        /// </summary>
        private IApplication _application;

        #region COM Registration Function(s)

        [ComRegisterFunction]
        [ComVisible(false)]
        static void RegisterFunction(Type registerType)
        {
            // Required for ArcGIS Component Category Registrar support
            ArcGISCategoryRegistration(registerType);
        }

        [ComUnregisterFunction]
        [ComVisible(false)]
        static void UnregisterFunction(Type registerType)
        {
            // Required for ArcGIS Component Category Registrar support
            ArcGISCategoryUnregistration(registerType);
        }

        static void ArcGISCategoryRegistration(Type registerType)
        {
            // Registers the bracketed CLSID key with the ArcMap command category.
            MxCommands.Register(string.Format(@"HKEY_CLASSES_ROOT\CLSID\{{{0}}}", registerType.GUID));
        }
        static void ArcGISCategoryUnregistration(Type registerType)
        {
            MxCommands.Unregister(string.Format(@"HKEY_CLASSES_ROOT\CLSID\{{{0}}}", registerType.GUID));
        }

        #endregion COM Registration Function(s)

        #region Constructor(s)

        /// <summary>
        /// Constructor.
        /// </summary>
        public LrsLocationFinderZoomCommand()
        {
            // Caption, message and tooltip share one resource string.
            m_category = "Roads and Highways";
            m_caption = Resources.ZoomToRouteLocation;
            m_message = Resources.ZoomToRouteLocation;
            m_toolTip = Resources.ZoomToRouteLocation;
            m_name = "AdvancedLRS_ZoomRouteLocation";
        }

        #endregion Constructor(s)

        #region Overriden Class Methods

        public override void OnCreate(object hook)
        {
            if (hook == null)
                return;

            _application = hook as IApplication;
            // Hosts other than ArcMap leave the command disabled.
            m_enabled = hook is IMxApplication;
        }

        public override void OnClick()
        {
            try
            {
                var mxDocument = _application.Document as IMxDocument;

                // A null document, a non-set context item or an empty set ends the click.
                var contextItem = mxDocument?.ContextItem as ISet;
                // No set found
                if ((contextItem == null) || (contextItem.Count == 0))
                    return;

                // After the rewind, only the first element of the set is used.
                contextItem.Reset();
                var geom = contextItem.Next() as IGeometry;
                // If the geometry is null or empty or if we go past the last element return
                if (geom.IsNullOrEmpty())
                    return;

                // With 0.005 the zoomed extent is 1/200 of the full extent in each dimension, as
                // long as the geometry still fits.
                ZoomToGeometry(geom, mxDocument, 0.005);
            }
            catch { }
        }

        /// <summary>
        /// The focus point is the point itself for a point, the spot halfway along the length for a
        /// polyline (QueryPoint with ratio 0.5), and the envelope center for anything else.
        /// </summary>
        private void ZoomToGeometry(IGeometry geometry, IMxDocument mxDocument, double zoomRatio)
        {
            // A ratio that is zero or negative becomes 1, so the zoom target becomes the full
            // extent's size centered on the focus point.
            if (zoomRatio <= 0)
                zoomRatio = 1;

            var activeView = mxDocument.FocusMap as IActiveView;

            // This new point is the output buffer that QueryPoint fills for polylines; for a point
            // geometry it is replaced by the geometry itself.
            IPoint focusPoint = new PointClass();
            // If Point use it
            if (geometry is IPoint)
            {
                focusPoint = (geometry as IPoint);
            }
            // If Polyline use query point mid
            else if (geometry is IPolyline)
            {
                (geometry as IPolyline).QueryPoint(
                    esriSegmentExtension.esriNoExtension,
                    0.5,
                    true,
                    focusPoint);
            }
            // Otherwise use centroid
            else
            {
                // Envelope center; for example, X from 10 to 30 and Y from 0 to 8 gives (20, 4).
                focusPoint.X = (geometry.Envelope.XMin + geometry.Envelope.XMax) / 2;
                focusPoint.Y = (geometry.Envelope.YMin + geometry.Envelope.YMax) / 2;
            }

            // For example, viewing 1000 units of a 100000-unit-wide full extent gives 0.01, which
            // is above 0.005, so the view zooms; at 400 units the ratio is 0.004 and the view only
            // pans.
            var currentViewWidthRatio = activeView.Extent.Width / activeView.FullExtent.Width;

            // Zoom to: if within zoom threshold zoom to features
            if (currentViewWidthRatio > zoomRatio)
            {
                // A 100000 by 80000 full extent centered on the focus point and expanded by 0.005
                // becomes 500 by 400.
                var zoomEnvelope = activeView.FullExtent;
                zoomEnvelope.CenterAt(focusPoint);
                // zoomRatio to zoom out (zoomRatio > 1) or in (0 < zoomRatio < 1)
                zoomEnvelope.Expand(zoomRatio, zoomRatio, true);
                // Ensure event is encapsulated
                if ((zoomEnvelope.Height < geometry.Envelope.Height) ||
                    (zoomEnvelope.Width < geometry.Envelope.Width))
                {
                    // When the geometry is taller or wider than that target, its own envelope
                    // grown by 20 percent per side ratio is used instead, centered on the geometry
                    // rather than on the focus point.
                    zoomEnvelope = geometry.Envelope;
                    zoomEnvelope.Expand(1.2, 1.2, true);
                }

                activeView.Extent = zoomEnvelope;
            }
            // Else pan to event
            else
            {
                // The pan branch keeps the current zoom level unless the geometry overflows it, in
                // which case the geometry's envelope grown by 10 percent is used.
                var zoomEnvelope = activeView.Extent;
                // Ensure event is encapsulated
                if ((zoomEnvelope.Height < geometry.Envelope.Height) ||
                    (zoomEnvelope.Width < geometry.Envelope.Width))
                {
                    zoomEnvelope = geometry.Envelope;
                    zoomEnvelope.Expand(1.1, 1.1, true);
                }

                // Recentering happens after any envelope replacement, so the pan always ends
                // centered on the focus point.
                zoomEnvelope.CenterAt(focusPoint);
                activeView.Extent = zoomEnvelope;
            }

            // Refreshes the whole view, not just one draw phase.
            activeView.Refresh();
        }
        #endregion Overriden Class Methods

        #region ICommandItem Implementations

        public string Action { get; set; }

        public bool BuiltIn => false;

        public string Caption { get; set; }

        /// <summary>
        /// The command item hands back this same object as its command.
        /// </summary>
        public ICommand Command => this;

        public void Delete()
        { }

        public void Execute()
        {
            // Runs the same path as a toolbar click.
            OnClick();
        }

        public object FaceID { get; set; }

        public bool Group { get; set; }

        public int HelpContextID { get; set; }

        public string HelpFile { get; set; }

        /// <summary>
        /// Built on each read from the class's GUID.
        /// </summary>
        public UID ID => new UIDClass { Value = GetType().GUID.ToBracketedUpperCaseString() };

        public int Index => 0;

        public string Message { get; set; }

        public string Name { get; set; }

        public ICommandBar Parent => null;

        public void Refresh()
        { }

        public void Reset()
        { }

        public esriCommandStyles Style { get; set; }

        public string Tag { get; set; }

        public string Tooltip { get; set; }

        public esriCommandTypes Type => esriCommandTypes.esriCmdTypeCommand;

        #endregion ICommandItem Implementations
    }
}
