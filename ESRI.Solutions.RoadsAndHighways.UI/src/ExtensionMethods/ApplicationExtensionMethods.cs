/*
 * Extension methods on the ArcMap application and its views that locate the Roads and Highways
 * extension, lazily create and cache the shared highway-tools object on it, refresh or collect the
 * screen displays of open map inset windows, make a command the current tool, and briefly flash a
 * geometry. The extension lookups cast the application to IExtensionManager and call FindExtension
 * with a UID string, and GetHighwaysToolsSharedExt builds on GetRoadsAndHighwaysExtension. The two
 * public flash methods fix a 333 ms delay and one repetition, then pass each target display to the
 * private FlashGeometry.
 */
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.ArcGIS.esriSystem;
using System;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.Solutions.RoadsAndHighways.UI.Extension;
using System.Collections.Generic;
using ESRI.ArcGIS.Display;
using NLog;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Controls;

namespace ESRI.Solutions.RoadsAndHighways.UI.ExtensionMethods
{
    public static class ApplicationExtensionMethods
    {
        /// <summary>
        /// Looks the extension up by its registered UID string and casts it to the concrete
        /// RoadsAndHighwaysExtension type, so a found extension of any other type yields null
        /// through the final as cast.
        /// </summary>
        public static RoadsAndHighwaysExtension GetRoadsAndHighwaysExtension(this IApplication application)
        {
            return application
                .Maybe(app => app as IExtensionManager)
                .IfNotNull(extensionManager => extensionManager
                    .FindExtension(new UIDClass()
                    {
                        Value = "ESRI.Solutions.RoadsAndHighways.UI.RoadsAndHighwaysExtension"
                    }))
                .IfNotNull(extension => extension as RoadsAndHighwaysExtension);
        }

        /// <summary>
        /// Uses the same UID lookup but casts to IExtensionConfig and returns true only when its
        /// State is esriESEnabled, so an extension that is loaded but disabled counts as not
        /// enabled.
        /// </summary>
        public static bool IsRoadsAndHighwaysExtensionEnabled(this IApplication application)
        {
            return application
                .Maybe(app => app as IExtensionManager)
                .IfNotNull(extensionManager => extensionManager
                    .FindExtension(new UIDClass()
                    {
                        Value = "ESRI.Solutions.RoadsAndHighways.UI.RoadsAndHighwaysExtension"
                    }))
                .IfNotNull(extension => extension as IExtensionConfig)
                .If(extensionConfig => extensionConfig.State == esriExtensionState.esriESEnabled)
                .ReturnSuccess();
        }

        /// <summary>
        /// Returns the shared highway-tools object kept on the extension's SharedObject. On first
        /// use it creates a HighwayDataManagementExtension and stores it there, so later calls
        /// reuse that instance. It returns null when the Roads and Highways extension is not found.
        /// </summary>
        public static Core.IHighwaysToolsShared GetHighwaysToolsSharedExt(this IApplication application)
        {
            var rhExtension = application.GetRoadsAndHighwaysExtension();
            if (rhExtension == null)
                return null;

            var landbaseExt = rhExtension.SharedObject as Core.IHighwaysToolsShared;
            if (landbaseExt == null)
            {
                landbaseExt = new HighwayDataManagementExtension(ref application);
                rhExtension.SharedObject = landbaseExt as IDisposable;
            }

            return landbaseExt;
        }

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Refreshes each open data window that is a map inset window. Any exception from the
        /// window set or from a refresh is swallowed, so callers never see a failure and the
        /// remaining windows may go unrefreshed.
        /// </summary>
        public static void RefreshViewerWindows(this IApplication application)
        {
            try
            {
                application
                    .Maybe(app => (app as IApplicationWindows))
                        .IfNotNull(applicationWindows => applicationWindows.DataWindows)
                            .Do(@set =>
                            {
                                // Reset puts the enumerator back at the first window in case the
                                // set was walked before. The loop stops at the end of the set or
                                // at the first entry that is not an IMapInsetWindow.
                                @set.Reset();
                                IMapInsetWindow mapInsetWindow;
                                while ((mapInsetWindow = @set.Next() as IMapInsetWindow) != null)
                                {
                                    mapInsetWindow.Refresh();
                                }

                            });
            }
            catch { }
        }

        /// <summary>
        /// Return a list of the ScreenDisplays of the data windows open in the application
        /// </summary>
        public static List<IScreenDisplay> ScreenDisplaysOfViewWindows(this IApplication application)
        {
            // Created before the try, so a list is always returned. It is empty when there are no
            // data windows and partial if enumeration throws part-way.
            var screenDisplays = new List<IScreenDisplay>();
            try
            {
                application.Maybe(app => (app as IApplicationWindows))
                        .IfNotNull(applicationWindows => applicationWindows.DataWindows)
                            .Do(@set =>
                            {
                                @set.Reset();
                                IMapInsetWindow mapInsetWindow;
                                while ((mapInsetWindow = @set.Next() as IMapInsetWindow) != null)
                                {
                                    screenDisplays.Add(mapInsetWindow.ScreenDisplay);
                                }
                            });
            }
            catch { }
            return screenDisplays;
        }

        /// <summary>
        /// Finds a command on the document's command bars by its UID string, such as a ProgID or
        /// GUID, and makes it the current tool. An unknown id does nothing and logs nothing; only a
        /// missing document or command-bar collection is logged, at debug level.
        /// </summary>
        public static void ActivateTool(this IApplication application, string commandId)
        {
            //Get Command Bars
            var commandBars = application
                .Maybe(app => app.Document)
                .IfNotNull(document => document.CommandBars);

            if (commandBars != null)
            {
                //Find the command
                var uid = new ESRI.ArcGIS.esriSystem.UIDClass();
                ((IUID)uid).Value = commandId;
                var command = commandBars.Find(uid, false, false);

                if (command != null)
                    application.CurrentTool = command;
            }
            else
            {
                Logger.Debug("Cannot obtain ArcMap.Document.CommandBars to activate tool: '{0}'", commandId);
            }
        }

        /// <summary>
        /// Flash the geometry received on the screen display of the active view
        /// </summary>
        /// <param name="activeView"></param>
        /// <param name="geometry"></param>
        /// <param name="color"></param>
        /// <param name="lineWidth"></param>
        public static void FlashGeometryOnceFor333(this IActiveView activeView, IGeometry geometry, IRgbColor color, double lineWidth = 6.0)
        {
            // One flash of 333 ms, as the method name says; lineWidth affects only polylines.
            const int milliSecDelay = 333;
            const int numberOfTimes = 1;
            FlashGeometry(activeView.ScreenDisplay, geometry, color, milliSecDelay, numberOfTimes, lineWidth);
        }

        /// <summary>
        /// Flash the geometry received on the DataView inset windows open in the MxApplication
        /// </summary>
        /// <param name="application"></param>
        /// <param name="geometry"></param>
        /// <param name="color"></param>
        /// <param name="lineWidth"></param>
        public static void FlashGeometryOnceFor333InDataWindows(this IApplication application, IGeometry geometry, IRgbColor color, double lineWidth = 6.0)
        {
            const int milliSecDelay = 333;
            const int numberOfTimes = 1;

            // Inset windows are flashed one after another, and FlashGeometry sleeps on the calling
            // thread, so three open inset windows block the call for about 3 × 333 = 999 ms.
            // Exceptions here are not caught.
            application
                .Maybe(app => (app as IApplicationWindows))
                .IfNotNull(applicationWindows => applicationWindows.DataWindows)
                .Do(@set =>
                {
                    @set.Reset();
                    IMapInsetWindow mapInsetWindow;
                    while ((mapInsetWindow = @set.Next() as IMapInsetWindow) != null)
                    {
                        FlashGeometry(mapInsetWindow.ScreenDisplay, geometry, color, milliSecDelay, numberOfTimes, lineWidth);
                    }
                });
        }

        /// <summary>
        /// Draws the geometry on the display, waits, then draws it again. A null geometry, color or
        /// display returns at once. Geometry types other than polygon, polyline, point and
        /// multipoint still start and finish a drawing pass but draw nothing.
        /// </summary>
        private static void FlashGeometry(IDisplay display, IGeometry geometry, IRgbColor color, int milliSecDelay, int numberOfTimes, double lineWidth)
        {
            if (geometry == null || color == null || display == null)
                return;

            for (int i = 0; i < numberOfTimes; i++)
            {
                // esriNoScreenCache draws straight to the window's device context rather than a
                // cached bitmap, so the flash appears at once.
                display.StartDrawing(display.hDC, (short)esriScreenCache.esriNoScreenCache);

                switch (geometry.GeometryType)
                {
                    case esriGeometryType.esriGeometryPolygon:
                    {
                        ISymbol bangSymbol = new SimpleFillSymbolClass
                        {
                            Color = color
                        } as ISymbol;

                        // The NOT-XOR pen inverts the pixels under the shape. Drawing the
                        // identical shape a second time inverts them back, so each case draws
                        // twice and the screen looks as before once the delay ends.
                        bangSymbol.ROP2 = esriRasterOpCode.esriROPNotXOrPen;

                        display.SetSymbol(bangSymbol);
                        display.DrawPolygon(geometry);

                        // Blocks the calling thread for the whole delay.
                        System.Threading.Thread.Sleep(milliSecDelay);

                        display.DrawPolygon(geometry);
                        break;
                    }
                    case esriGeometryType.esriGeometryPolyline:
                    {
                        ISymbol bangSymbol = new SimpleLineSymbolClass
                        {
                            Width = lineWidth,
                            Color = color
                        } as ISymbol;

                        bangSymbol.ROP2 = esriRasterOpCode.esriROPNotXOrPen;

                        display.SetSymbol(bangSymbol);
                        display.DrawPolyline(geometry);

                        System.Threading.Thread.Sleep(milliSecDelay);

                        display.DrawPolyline(geometry);
                        break;
                    }
                    case esriGeometryType.esriGeometryPoint:
                    {
                        // Points ignore lineWidth and use a fixed circle marker of size 12.
                        ISymbol bangSymbol = new SimpleMarkerSymbolClass
                        {
                            Style = esriSimpleMarkerStyle.esriSMSCircle,
                            Size = 12,
                            Color = color
                        } as ISymbol;

                        bangSymbol.ROP2 = esriRasterOpCode.esriROPNotXOrPen;

                        display.SetSymbol(bangSymbol);
                        display.DrawPoint(geometry);

                        System.Threading.Thread.Sleep(milliSecDelay);

                        display.DrawPoint(geometry);
                        break;
                    }
                    case esriGeometryType.esriGeometryMultipoint:
                    {
                        ISymbol bangSymbol = new SimpleMarkerSymbolClass
                        {
                            Style = esriSimpleMarkerStyle.esriSMSCircle,
                            Size = 12,
                            Color = color
                        } as ISymbol;

                        bangSymbol.ROP2 = esriRasterOpCode.esriROPNotXOrPen;

                        display.SetSymbol(bangSymbol);
                        display.DrawMultipoint(geometry);

                        System.Threading.Thread.Sleep(milliSecDelay);

                        display.DrawMultipoint(geometry);
                        break;
                    }
                    default:
                        break;
                }

                display.FinishDrawing();
            }
        }
    }
}
