/*
 * Briefly flashes the first geometry of the document's context item set on the active view's
 * screen display. OnCreate keeps the application and enables the command only inside ArcMap.
 * OnClick, which Execute also calls, takes the first element of the set and passes it to
 * FlashGeometry with a 500 ms delay. FlashGeometry draws the shape with an inverting raster
 * operation, waits, and then draws it again, and the second pass erases the first. Nothing is
 * added to the map, and OnClick swallows any exception.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Display;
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
    /// A command that allows a user to flash a route location event using the
    /// current selected set.
    /// </summary>
    [Guid("882864bc-cf1c-463e-99e3-5b33b1f8228f")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("ESRI.Solutions.AdvancedLRS.UI.LrsLocationFinderFlashCommand")]
    [ComVisible(true)]
    public sealed class LrsLocationFinderFlashCommand : ESRI.ArcGIS.ADF.BaseClasses.BaseCommand, ICommandItem
    {
        /// <summary>
        /// Set in OnCreate; it stays null for a null or non-IApplication hook, and OnClick then
        /// fails inside its try block, which hides the error.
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
            // Registers the bracketed CLSID key with the ArcMap command category; the doubled
            // braces become literal braces.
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
        public LrsLocationFinderFlashCommand()
        {
            // Caption, message and tooltip share a single resource string.
            m_category = "Roads and Highways";
            m_caption = Resources.FlashRouteLocation;
            m_message = Resources.FlashRouteLocation;
            m_toolTip = Resources.FlashRouteLocation;
            m_name = "AdvancedLRS_FlashRouteLocation";
        }

        #endregion Constructor(s)

        #region Overriden Class Methods

        public override void OnCreate(object hook)
        {
            // A null hook leaves _application unset and m_enabled at its base-class value.
            if (hook == null)
                return;

            _application = hook as IApplication;
            //Disable if it is not ArcMap
            m_enabled = hook is IMxApplication;
        }

        public override void OnClick()
        {
            try
            {
                var mxDocument = _application.Document as IMxDocument;

                // A null document, a context item that is not an ISet, or an empty set ends the
                // click without flashing.
                var contextItem = mxDocument?.ContextItem as ISet;
                // No set found
                if ((contextItem == null) || (contextItem.Count == 0))
                    return;

                // Rewinding first makes Next return the first element; any later elements are
                // ignored.
                contextItem.Reset();
                var geom = contextItem.Next() as IGeometry;
                // If the geometry is null or empty or if we go past the last element return
                if (geom.IsNullOrEmpty())
                    return;

                IRgbColor lineColor = new RgbColorClass
                {
                    Red = 70,
                    Green = 130,
                    Blue = 180
                };

                // The 500 ms delay is how long the shape stays visible, and the UI thread is
                // blocked for that time.
                FlashGeometry(geom, lineColor, mxDocument.ActiveView.ScreenDisplay, 500);
            }
            catch { }
        }

        /// <summary>
        /// A null geometry, color or display returns before StartDrawing is called. Each supported
        /// type sets a symbol, draws, sleeps for delay milliseconds and draws again. Any geometry
        /// type other than polygon, polyline, point or multipoint still opens and closes drawing
        /// but draws nothing.
        /// </summary>
        public void FlashGeometry(IGeometry geometry, IRgbColor color, IDisplay display, int delay)
        {
            if ((geometry == null) || (color == null) || (display == null))
                return;

            // Drawing goes straight to the window's device context rather than into a screen
            // cache, so the flash is not kept for later redraws.
            display.StartDrawing(display.hDC, (short)esriScreenCache.esriNoScreenCache);
            var geometryType = geometry.GeometryType;
            switch (geometryType)
            {
                case esriGeometryType.esriGeometryPolygon:
                {
                    var symbol = new SimpleFillSymbolClass { Color = color };
                    var symbolSymbol = symbol as ISymbol;
                    // With NotXOrPen each pixel becomes NOT(screen XOR pen); applying this twice
                    // with the same pen gives back the original screen pixel, so the second
                    // DrawPolygon restores the display.
                    symbolSymbol.ROP2 = esriRasterOpCode.esriROPNotXOrPen;
                    display.SetSymbol(symbolSymbol);
                    display.DrawPolygon(geometry);
                    // A delay of zero makes the shape appear and vanish at once.
                    Thread.Sleep(delay);
                    display.DrawPolygon(geometry);
                }
                    break;

                case esriGeometryType.esriGeometryPolyline:
                {
                    // Lines are drawn 4 wide so that the inverted stroke is easy to see.
                    var symbol = new SimpleLineSymbolClass { Width = 4, Color = color };
                    var symbolSymbol = symbol as ISymbol;
                    symbolSymbol.ROP2 = esriRasterOpCode.esriROPNotXOrPen;
                    display.SetSymbol(symbolSymbol);
                    display.DrawPolyline(geometry);
                    Thread.Sleep(delay);
                    display.DrawPolyline(geometry);
                }
                    break;
                case esriGeometryType.esriGeometryPoint:
                {
                    // Points and multipoints use identical size-8 circle markers.
                    var symbol = new SimpleMarkerSymbolClass
                    {
                        Style = esriSimpleMarkerStyle.esriSMSCircle,
                        Size = 8,
                        Color = color
                    };

                    var symbolSymbol = symbol as ISymbol;
                    symbolSymbol.ROP2 = esriRasterOpCode.esriROPNotXOrPen;
                    display.SetSymbol(symbolSymbol);
                    display.DrawPoint(geometry);
                    Thread.Sleep(delay);
                    display.DrawPoint(geometry);
                }
                    break;

                case esriGeometryType.esriGeometryMultipoint:
                {
                    var symbol = new SimpleMarkerSymbolClass
                    {
                        Style = esriSimpleMarkerStyle.esriSMSCircle,
                        Size = 8,
                        Color = color
                    };

                    var symbolSymbol = symbol as ISymbol;
                    symbolSymbol.ROP2 = esriRasterOpCode.esriROPNotXOrPen;
                    display.SetSymbol(symbolSymbol);
                    // All vertices of the multipoint are drawn with the same marker and then
                    // erased together by the second call.
                    display.DrawMultipoint(geometry);
                    Thread.Sleep(delay);
                    display.DrawMultipoint(geometry);
                }
                    break;
            }

            // Ends the drawing session opened by StartDrawing; it is reached for supported and
            // unsupported types alike.
            display.FinishDrawing();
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
        /// Built on each read from the class's GUID, matching the Guid attribute.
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
