/*
 * Draws the first geometry of the document's context item set as a graphic element on the focus
 * map. OnCreate keeps the hosting application and enables the command only inside ArcMap. OnClick,
 * which Execute also calls, rewinds the set and takes its first element. It passes that element to
 * AddGraphicToMap with one fixed RGB color and then refreshes the graphics phase of the active
 * view. OnClick swallows any exception, so a failure shows no message.
 */
using System;
using System.Runtime.InteropServices;

using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.SystemUI;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.UI.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.UI.Properties;

namespace ESRI.Solutions.AdvancedLRS.UI.Commands
{
    /// <summary>
    /// A command that allows a user to draw a route location event using the
    /// current selected set.
    /// </summary>
    [Guid("12CBC9FD-8371-4ED8-88A4-9C5C42269C0F")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("ESRI.Solutions.AdvancedLRS.UI.LrsLocationFinderDrawCommand")]
    [ComVisible(true)]
    public sealed class LrsLocationFinderDrawCommand : ESRI.ArcGIS.ADF.BaseClasses.BaseCommand, ICommandItem
    {
        /// <summary>
        /// Set in OnCreate; it stays null for a null hook or a hook that is not an IApplication,
        /// and OnClick then fails inside its try block, which hides the error.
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
            // Registers the class's CLSID key with the ArcMap command category; the doubled braces
            // in the format string produce literal braces around the GUID.
            MxCommands.Register(string.Format(@"HKEY_CLASSES_ROOT\CLSID\{{{0}}}", registerType.GUID));
        }
        static void ArcGISCategoryUnregistration(Type registerType)
        {
            // Reverses the registration above using the same bracketed CLSID key.
            MxCommands.Unregister(string.Format(@"HKEY_CLASSES_ROOT\CLSID\{{{0}}}", registerType.GUID));
        }

        #endregion COM Registration Function(s)

        #region Constructor(s)

        /// <summary>
        /// Constructor.
        /// </summary>
        public LrsLocationFinderDrawCommand()
        {
            // Caption, message and tooltip all share one resource string, while the category and
            // the fixed name identify the command in the host's command lists.
            m_category = "Roads and Highways";
            m_caption = Resources.DrawRouteLocation;
            m_message = Resources.DrawRouteLocation;
            m_toolTip = Resources.DrawRouteLocation;
            m_name = "AdvancedLRS_DrawRouteLocation";
        }

        #endregion Constructor(s)

        #region Overriden Class Methods

        public override void OnCreate(object hook)
        {
            // A null hook leaves _application unset and m_enabled at its base-class value.
            if (hook == null)
                return;

            _application = hook as IApplication;
            // Any host that is not an ArcMap application disables the command.
            m_enabled = hook is IMxApplication;
        }

        public override void OnClick()
        {
            try
            {
                var mxDocument = _application.Document as IMxDocument;

                // The context item must be an ISet; a null document, a non-set item or an empty
                // set ends the click without drawing.
                var contextItem = mxDocument?.ContextItem as ISet;
                // No set found
                if ((contextItem == null) || (contextItem.Count == 0))
                    return;

                // Reset rewinds the set's enumerator so that Next returns its first element; only
                // that element is drawn, even when the set holds several.
                contextItem.Reset();
                var geom = contextItem.Next() as IGeometry;
                // If the geometry is null or empty or if we go past the last element return
                if (geom.IsNullOrEmpty())
                    return;

                var lineColor = new RgbColorClass
                {
                    Red = 70,
                    Green = 130,
                    Blue = 180
                };

                // The same color serves as both the fill color and the outline color.
                AddGraphicToMap(mxDocument.FocusMap, geom, lineColor, lineColor);
                // Only the graphics phase is redrawn; the null data and null envelope arguments
                // refresh that phase over the whole view, so the new element becomes visible.
                _application.GetActiveView().PartialRefresh(esriViewDrawPhase.esriViewGraphics, null, null);
            }
            catch { }
        }

        /// <summary>
        /// Picks a symbol by geometry type: a point gets an outlined circle marker of size 8, a
        /// polyline a solid line of width 5, and a polygon a forward-diagonal hatch fill. The map
        /// is cast directly to IGraphicsContainer, so a map without that interface throws here.
        /// </summary>
        public void AddGraphicToMap(IMap map, IGeometry geometry, IRgbColor rgbColor, IRgbColor outlineRgbColor)
        {
            var graphicsContainer = (IGraphicsContainer)map;

            IElement element = null;
            if (geometry.GeometryType == esriGeometryType.esriGeometryPoint)
            {
                var markerSymbol = new SimpleMarkerSymbolClass
                {
                    Color = rgbColor,
                    Outline = true,
                    OutlineColor = outlineRgbColor,
                    Size = 8,
                    Style = esriSimpleMarkerStyle.esriSMSCircle
                };

                var markerElement = new MarkerElementClass { Symbol = markerSymbol };
                element = markerElement;
            }
            else if (geometry.GeometryType == esriGeometryType.esriGeometryPolyline)
            {
                var lineSymbol = new SimpleLineSymbolClass
                {
                    Color = rgbColor,
                    Style = esriSimpleLineStyle.esriSLSSolid,
                    Width = 5
                };

                var linElement = new LineElementClass { Symbol = lineSymbol };
                element = linElement;
            }
            else if (geometry.GeometryType == esriGeometryType.esriGeometryPolygon)
            {
                var fillSymbol = new SimpleFillSymbolClass
                {
                    Color = rgbColor,
                    Style = esriSimpleFillStyle.esriSFSForwardDiagonal
                };

                var polygonElement = new PolygonElementClass { Symbol = fillSymbol };
                element = polygonElement;
            }

            // Multipoints and every other unhandled geometry type leave element null, so the
            // method returns before the graphics container is changed.
            if (element == null)
                return;

            // assign the geometry and add to graphics container
            element.Geometry = geometry;
            // The second argument of AddElement is the z-order, here 0.
            graphicsContainer.AddElement(element, 0);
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
        /// Built anew on each read from the class's GUID, so it matches the Guid attribute on the
        /// class.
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
