using System;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Editor;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using NLog;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.UI;
using ESRI.Solutions.AdvancedLRS.UI.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.ArcGIS.Controls;
using System.Diagnostics.CodeAnalysis;

namespace ESRI.Solutions.RoadsAndHighways.UI.HelperClasses
{
    /// <summary>
    /// EditFeatureImpl provides some common services for Point and Linear Feature Creation in the Roads And Highways Toolbar.
    /// </summary>
    public abstract class EditFeatureImpl
    {
        /// <summary>
        /// Logger instance from NLog Nuget package.
        /// </summary>
        protected static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        #region references
        /// <summary>
        /// Main ArcMap application object.
        /// </summary>
        protected IApplication _app;
        #endregion
        #region public

        /// <summary>
        /// Gets the nearest route and measure at the supplied split point, using given route featureclass.
        /// </summary>
        /// <param name="routeFeature">Feature with which the point event will be associated</param>
        /// <param name="splitPoint">Point to calculate measure for</param>
        /// <param name="network">Contains attributes necessary for UOM conversions.</param>
        /// <param name="route">PointEvent route</param>
        /// <param name="measure"> formatted for the unit of measure.</param>
        /// <param name="uom">Unit of measure</param>
        /// <returns>True (success) or False (failure)</returns>
        public bool GetRouteInfo(IFeature routeFeature, IPoint splitPoint, NetworkRouteRepository networkRouteRepository, Network network, out NetworkRoute route, out string measure, out string uom)
        {
            // The out values start empty, so a failure returns false with empty strings and a null
            // route.
            route = null;
            measure = string.Empty;
            uom = string.Empty;
            try
            {
                route = networkRouteRepository.GetSingleFromRow(routeFeature);
                // The measure stays empty when no M value can be found at the point, which makes
                // this method return false.
                double? interpolatedMeasure = this.GetMValue(routeFeature.Shape as IPolyline, splitPoint);
                if (interpolatedMeasure.HasValue)
                    measure = interpolatedMeasure.Value.ToString(network.GetMeasureFormat());

                uom = ESRI.Solutions.AdvancedLRS.Core.LrsUnits.GetUnitName(network.UnitsOfMeasure);

                // Success needs all three results: a route row, a formatted measure, and a unit
                // name.
                return route != null && ! string.IsNullOrEmpty(measure) && !string.IsNullOrEmpty(uom);
            }
            catch (Exception ex)
            {
                Logger.ErrorException(ex.Message, ex);
                return false;
            }
        }
        #endregion
        /// <summary>
        /// Gets route measure for a given point
        /// </summary>
        /// <param name="routeShape">The route to get the measure from.</param>
        /// <param name="point">The point relative to the route.</param>
        /// <returns></returns>
        private double? GetMValue(IPolyline routeShape, IPoint point)
        {
            try
            {
                // The precision argument of 9 and the other constructor values decide how the M
                // value is looked up.
                MeasureIdentifier measureIdentifier = new MeasureIdentifier(null, 9, false);
                double measure = measureIdentifier.GetMAtPoint(routeShape, point);
                // NaN means no measure could be found at the point and is reported as null. Any
                // exception from the lookup is also reported as null rather than logged.
                return (double.IsNaN(measure) == false) ? (double?)measure : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        #region helper methods
        /// <summary>
        /// Turns a screen click into a map point and a search envelope. Both outputs are null when
        /// there is no map document, no focus map, or an empty full extent.
        /// </summary>
        protected void TransformCoordinates(IApplication app, int x, int y, double mxdSearchTolerance,
                                            out IPoint selectedPoint, out IEnvelope envelope)
        {
            selectedPoint = null;
            envelope = null;

            IMxDocument mxDoc = app.Document as IMxDocument;
            if (mxDoc == null) return;

            IMap map = mxDoc.FocusMap;
            IActiveView activeView = map as IActiveView;
            if (map == null || activeView == null || activeView.FullExtent.IsEmpty) return;

            // This is used without a null check, so SnapPoint throws when no editor snap
            // environment is available.
            ISnapEnvironment snap = app.GetEditor() as ISnapEnvironment;

            IDisplayTransformation displayTransformation = activeView.ScreenDisplay.DisplayTransformation;
            selectedPoint = displayTransformation.ToMapPoint(x, y);

            // If snap environment can find any point then use this point for selection, otherwise - the pixel search tolerance around the clicked point is used
            if (snap.SnapPoint(selectedPoint))
            {
                // When snapping succeeds, the envelope is centered on the snapped point and grows
                // by the map-unit tolerance on each side. For example, a tolerance of 2 turns the
                // point into a 4 by 4 box.
                envelope = selectedPoint.Envelope;
                envelope.Expand(mxdSearchTolerance, mxdSearchTolerance, false);
            }
            else
            {
                // With no snap, a square of twice the document's pixel search tolerance is built
                // around the click. For example, a click at (100, 50) with 3 pixels gives left 97,
                // top 47, right 103, bottom 53.
                tagRECT viewPixel;
                viewPixel.left = x - mxDoc.SearchTolerancePixels;
                viewPixel.top = y - mxDoc.SearchTolerancePixels;
                viewPixel.right = x + mxDoc.SearchTolerancePixels;
                viewPixel.bottom = y + mxDoc.SearchTolerancePixels;

                envelope = new EnvelopeClass();

                displayTransformation.TransformRect(envelope, ref viewPixel, 5);
                envelope.SpatialReference = map.SpatialReference;

                selectedPoint = new PointClass();
                // The unsnapped selection point is the center of the transformed envelope rather
                // than the raw click point, so the point and the envelope stay consistent.
                selectedPoint.PutCoords(0.5 * (envelope.XMin + envelope.XMax), 0.5 * (envelope.YMin + envelope.YMax));
                selectedPoint.SpatialReference = envelope.SpatialReference;
            }
        }
        #endregion
        #region flash geometry

        /// <summary>
        /// Flash an input geometry, often before actually processing the geometry.
        /// Note: default is one long flash, because point must 'appear' the same
        /// style as final set and does not require the brief flash update.
        /// </summary>
        /// <param name="app">ArcMap IApplication application</param>
        /// <param name="geometry"></param>
        public void FlashGeometry(IApplication app, IGeometry geometry, bool longFlash = true)
        {
            try
            {
                if (geometry == null || geometry.IsEmpty) return;

                IMxDocument mxDoc = app.Document as IMxDocument;
                if (mxDoc == null) return;

                IMap map = mxDoc.FocusMap;
                IActiveView activeView = map as IActiveView;
                if (map == null || activeView == null || activeView.FullExtent.IsEmpty) return;

                // The geometry is cloned before projecting so that the caller's geometry is not
                // reprojected into the map's spatial reference.
                geometry = geometry.Clone<IGeometry>();
                geometry.Project(map.SpatialReference);

                IScreenDisplay display = activeView.ScreenDisplay;

                // symbol properties
                IRgbColor rgbColor = new RgbColor();
                rgbColor.Red = 255;

                // A long flash draws 5 cycles with a 100 ms pause between them. A short flash
                // draws a single cycle.
                for (int iFlashCount = longFlash ? 5 : 1, iFlash = 1; iFlash <= iFlashCount; iFlash++)
                {
                    if (iFlash > 1)
                        System.Threading.Thread.Sleep(100);

                    display.StartDrawing(0, (System.Int16)esriScreenCache.esriNoScreenCache);

                    ISymbol symbol;
                    switch (geometry.GeometryType)
                    {
                        case esriGeometryType.esriGeometryPolyline: // polyline
                            ISimpleLineSymbol simpleLineSymbol = new SimpleLineSymbol();
                            simpleLineSymbol.Width = 4;
                            simpleLineSymbol.Color = rgbColor;

                            symbol = simpleLineSymbol as ISymbol;
                            // The NotXOrPen raster op makes the second draw of the same shape undo
                            // the first, so each cycle shows the shape for 100 ms and then leaves
                            // the screen as it was. This only holds if both draws use the same
                            // symbol and geometry.
                            symbol.ROP2 = ESRI.ArcGIS.Display.esriRasterOpCode.esriROPNotXOrPen;

                            display.SetSymbol(symbol);
                            display.DrawPolyline(geometry);
                            System.Threading.Thread.Sleep(100);
                            display.DrawPolyline(geometry);
                            break;
                        case esriGeometryType.esriGeometryPolygon: // polygon
                            ISimpleFillSymbol simpleFillSymbol = new SimpleFillSymbol();
                            simpleFillSymbol.Color = rgbColor;

                            symbol = simpleFillSymbol as ISymbol;
                            symbol.ROP2 = ESRI.ArcGIS.Display.esriRasterOpCode.esriROPNotXOrPen;

                            display.SetSymbol(symbol);
                            display.DrawPolygon(geometry);
                            System.Threading.Thread.Sleep(100);
                            display.DrawPolygon(geometry);
                            break;
                        case esriGeometryType.esriGeometryMultipoint: // multipoint
                        case esriGeometryType.esriGeometryPoint: // point
                            ISimpleMarkerSymbol simpleMarkerSymbol = new SimpleMarkerSymbol();
                            simpleMarkerSymbol.Color = rgbColor;
                            simpleMarkerSymbol.Size = 12;

                            symbol = simpleMarkerSymbol as ISymbol;
                            symbol.ROP2 = ESRI.ArcGIS.Display.esriRasterOpCode.esriROPNotXOrPen;

                            display.SetSymbol(symbol);
                            display.DrawPoint(geometry);
                            System.Threading.Thread.Sleep(100);
                            display.DrawPoint(geometry);
                            break;
                    }

                    // Geometry types not listed in the switch are skipped without drawing, but
                    // each cycle still starts and finishes drawing.
                    display.FinishDrawing();
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Use HookHelper to flash geometry instead of manually doing it
        /// </summary>
        /// <param name="app"></param>
        /// <param name="shape"></param>
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Fix for next service pack")]
        public void FlashGeometry2(IApplication app, Object shape)
        {
            try
            {
                // The hook helper is given the application so that it flashes on ArcMap's own
                // active view.
                HookHelperClass hookHelper = new HookHelperClass();
                hookHelper.Hook = app;
                IGeometry g = shape as IGeometry;
                // A shape that is not an IGeometry is ignored without any log entry.
                if (g != null)
                {
                    // Check if the geometry can be flashed based on its esriGeometryType
                    if (hookHelper.get_ActionSupported(g, esriHookActions.esriHookActionsFlash))
                    {
                        // Flash it.  
                        hookHelper.DoAction(g, esriHookActions.esriHookActionsFlash);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException(ex.Message, ex);
            }
        }
        #endregion
    }
}
