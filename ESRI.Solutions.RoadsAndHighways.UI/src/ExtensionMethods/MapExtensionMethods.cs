/*
 * Extension methods on ArcMap maps that find layers by feature class or shape type and manage
 * named graphic elements in the map's graphics container. Elements are added under a caller-chosen
 * id written to their Name. RemoveGraphics deletes every element whose Name matches an id,
 * ignoring case, and its list overload refreshes only once at the end. Geometries handed to
 * AddGraphic and AddSourceGeometryGraphic are cloned before being projected into the map's spatial
 * reference, so the caller's geometry stays unchanged. Refreshes redraw only the graphics phase
 * through PartialRefresh.
 */
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geometry;
using NLog;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using System;
using ESRI.ArcGIS.Catalog;

using ESRI.Solutions.LocationReferencing.Core.ExtensionMethods;
using System.IO;

namespace ESRI.Solutions.RoadsAndHighways.UI.ExtensionMethods
{
    public static class MapExtensionMethods
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Walks every layer, including layers nested in group layers, and returns the first
        /// feature layer that is valid, visible, selectable and bound to the given feature class.
        /// It returns null when no layer qualifies or when either argument is null.
        /// </summary>
        public static IFeatureLayer GetFirstFeatureLayerUsingThisFeatureClass(this IMap map, IFeatureClass featureClass)
        {
            if (map == null || featureClass == null)
                return null;

            // A null UID selects layers of every type, and true makes the enumeration recurse into
            // group layers.
            var allLayers = map.Layers[null, true];
            allLayers.Reset();

            ILayer layer;
            while ((layer = allLayers.Next()) != null)
            {
                var featureLayer = layer as IFeatureLayer;
                // The feature class is compared with ==, so a layer matches only when it holds
                // that same feature class reference.
                if (featureLayer != null 
                    && featureLayer.Valid 
                    && featureLayer.Visible 
                    && featureLayer.Selectable 
                    && featureLayer.FeatureClass == featureClass)
                    return featureLayer;
            }

            return null;
        }

        /// <summary>
        /// Remove the elements with the given ids from the map.Graphics layer
        /// </summary>
        /// <param name="map"></param>
        /// <param name="uniqueElementsIds">List of element Ids to remove from the map</param>
        public static void RemoveGraphics(this IMap map, List<string> uniqueElementsIds)
        {
            if (map == null || uniqueElementsIds == null )
                return;

            // Each id is removed without its own refresh, and one graphics-phase refresh follows,
            // so removing n ids costs one redraw instead of n. An empty list still triggers that
            // single refresh.
            foreach (var elementId in uniqueElementsIds)
                map.RemoveGraphics(elementId, refreshMap: false);

            var activeView = map as IActiveView;
            if (activeView != null)
                activeView.PartialRefresh(esriViewDrawPhase.esriViewGraphics, null, null);
        }

        /// <summary>
        /// Check name of element (IElementProperties3) to remove element from the Graphics layer.  Used to clear graphics for the specificed chain Calibration Pt or error result
        /// </summary>
        /// <param name="map"></param>
        /// <param name="elementId"></param>
        public static void RemoveGraphics(this IMap map, string elementId, bool refreshMap = true)
        {
            // Returns silently when the map is not a graphics container.
            var graphicsContainer = map as IGraphicsContainer;
            if (graphicsContainer == null)
                return;

            // Both sides are upper-cased, so the id "CHAIN1" removes an element named "chain1".
            // Every element with that name is removed, not just the first.
            string compareName = elementId.ToUpper();

            // Matches are gathered during the walk and deleted in a second pass, so the container
            // is not changed while Next is enumerating it.
            var list = new List<IElement>();
            graphicsContainer.Reset();
            IElement element = null;
            while ((element = graphicsContainer.Next()) != null)
            {

                var elementProperties = element as IElementProperties3;
                if (elementProperties != null && elementProperties.Name.ToUpper() == compareName)
                {
                    list.Add(element);
                }
            }

            foreach (var element2 in list)
            {
                graphicsContainer.DeleteElement(element2);
                graphicsContainer.Reset();
            }

            // The list overload passes false here because it refreshes once after all removals.
            if (refreshMap)
            {
                var activeView = map as IActiveView;
                if (activeView != null)
                    activeView.PartialRefresh(esriViewDrawPhase.esriViewGraphics, null, null);
            }
        }

        /// <summary>
        /// Determine if there are any IGeoFeatureLayers of the given shape type in the Map that are selectable
        /// </summary>
        /// <param name="map"></param>
        /// <param name="shapeType"></param>
        /// <returns></returns>
        public static bool DoesExistSelectableGeoFeatureLayer(this IMap map, esriGeometryType shapeType)
        {
            // Returns true at the first selectable geo-feature layer, searched through nested
            // group layers too, whose feature class has exactly the requested shape type. Layers
            // without a feature class are skipped, and a null map gives false.
            if (map == null)
                return false;

            //get all layers
            var allLayers = map.Layers[null, true];
            allLayers.Reset();

            ILayer layer;

            while ((layer = allLayers.Next()) != null)
            {
                var geoFeatureLayer = layer as IGeoFeatureLayer;
                if (geoFeatureLayer != null 
                    && geoFeatureLayer.FeatureClass != null 
                    && geoFeatureLayer.FeatureClass.ShapeType == shapeType 
                    && geoFeatureLayer.Selectable)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Add a Text string to the map.Graphics layer
        /// </summary>
        /// <param name="map"></param>
        /// <param name="geometry">Point geometry to serve as the base for drawing text</param>
        public static void AddTextGraphic(this IMap map, IGeometry geometry, string elementUniqId, string textString, double offsetX = 0.0, double offsetY = 0.0)
        {
            // Builds a text element of size 12 named elementUniqId at the given geometry, so
            // RemoveGraphics can later find it by that id. The offsets move the text away from its
            // anchor without changing the geometry. The geometry is not cloned or projected here,
            // and no refresh is made.
            var mapGraphics = map as IGraphicsContainer;
            if (mapGraphics == null)
                return;

            var symbol = new TextSymbolClass { Size = 12.0 };
            (symbol as ISimpleTextSymbol).XOffset = offsetX;
            (symbol as ISimpleTextSymbol).YOffset = offsetY;

            var textElement = new TextElementClass();
            textElement.Symbol = symbol;
            textElement.Text = textString;

            var element = (IElement)textElement;
            element.Geometry = geometry;

            // This Name is the value RemoveGraphics compares against the id.
            var elementProperties = element as IElementProperties;
            if (elementProperties != null)
                elementProperties.Name = elementUniqId;

            mapGraphics.AddElement(element, 0);
        }

        /// <summary>
        /// Adds a point, polyline or polygon element named elementId, with a style chosen by
        /// geometry type. Other geometry types add nothing, though a refresh still happens when
        /// refreshMap is true. outlineRgbColor is used only for points.
        /// </summary>
        public static void AddGraphic(this IMap map, IGeometry origGeometry, IRgbColor rgbColor, IRgbColor outlineRgbColor, string elementId, bool refreshMap = false)
        {
            var geomToClone = origGeometry as ESRI.ArcGIS.esriSystem.IClone;
            if (map == null || geomToClone == null)
                return;

            // Cloning keeps the caller's geometry unchanged, because Project further down
            // reprojects the geometry in place.
            var geometry = geomToClone.Clone() as IGeometry;
            if (geometry == null)
                return;

            var mapGraphics = map as IGraphicsContainer;
            IElement element = null;
            switch (geometry.GeometryType)
            {
                case esriGeometryType.esriGeometryPoint:
                    var markerSymbol = new SimpleMarkerSymbolClass
                    {
                        Color = rgbColor,
                        Outline = true,
                        OutlineColor = outlineRgbColor,
                        Size = 10.0,
                        Style = esriSimpleMarkerStyle.esriSMSCircle
                    };
                    var markerElement = new MarkerElementClass();
                    markerElement.Symbol = markerSymbol;
                    element = markerElement as IElement;
                    break;
                case esriGeometryType.esriGeometryPolyline:
                    var lineSymbol = new SimpleLineSymbolClass
                    {
                        Color = rgbColor,
                        Style = esriSimpleLineStyle.esriSLSSolid,
                        Width = 2.0
                    };
                    var lineElement = new LineElementClass();
                    lineElement.Symbol = lineSymbol;
                    element = lineElement as IElement;
                    break;
                // Polygons get a forward-diagonal hatch in rgbColor rather than a solid fill.
                case esriGeometryType.esriGeometryPolygon:
                    var fillSymbol = new SimpleFillSymbolClass
                    {
                        Color = rgbColor,
                        Style = esriSimpleFillStyle.esriSFSForwardDiagonal
                    };
                    var polygonElement = new PolygonElementClass();
                    polygonElement.Symbol = fillSymbol;
                    element = polygonElement as IElement;
                    break;
            }
            if (element != null)
            {
                var elementProperties = element as IElementProperties3;
                if (elementProperties != null)
                    elementProperties.Name = elementId;

                // Projecting into the map's spatial reference lines the element up with the map's
                // layers when the source geometry is in another coordinate system.
                geometry.Project(map.SpatialReference);
                element.Geometry = geometry;
                mapGraphics.AddElement(element, 0);
            }

            if (refreshMap)
            {
                var activeView = map as IActiveView;
                if (activeView != null)
                    activeView.PartialRefresh(esriViewDrawPhase.esriViewGraphics, null, null);
            }
        }
        /// <summary>
        /// Display Start-End geometry with a line and arrow
        /// </summary>
        /// <param name="map"></param>
        /// <param name="origGeometry"></param>
        public static void AddSourceGeometryGraphic(this IMap map, IGeometry origGeometry, IRgbColor rgbColor, IRgbColor outlineRgbColor, string elementUniqId)
        {
            // Only polylines get an element: a line of width 2 with a plain arrowhead at its end,
            // which shows the direction from the line's start to its end. Any other geometry type,
            // a null map or a geometry that cannot be cloned adds nothing. Nothing here refreshes
            // the view.
            var geomToClone = origGeometry as ESRI.ArcGIS.esriSystem.IClone;
            if (map == null || geomToClone == null)
                return;

            var geometry = geomToClone.Clone() as IGeometry;
            if (geometry == null)
                return;

            IElement element = null;
            if (geometry.GeometryType == esriGeometryType.esriGeometryPolyline)
            {
                var lineDecorationElement = new SimpleLineDecorationElementClass();
                // Line-decoration positions are fractions of the line's length, so 1.0 puts the
                // arrowhead on the end point and 0.0 would put it on the start.
                lineDecorationElement.AddPosition(1.0);
                lineDecorationElement.MarkerSymbol = new ArrowMarkerSymbolClass();
                var arrowMarkerSymbol = new ESRI.ArcGIS.Display.ArrowMarkerSymbolClass();
                arrowMarkerSymbol.Color = rgbColor;
                arrowMarkerSymbol.Length = 12.0;
                arrowMarkerSymbol.Style = ESRI.ArcGIS.Display.esriArrowMarkerStyle.esriAMSPlain;
                arrowMarkerSymbol.Width = 8.0;
                lineDecorationElement.MarkerSymbol = arrowMarkerSymbol;

                var lineDecoration = new LineDecorationClass();
                lineDecoration.AddElement(lineDecorationElement);

                var lineSymbol = new CartographicLineSymbolClass { Width = 2.0, Color = rgbColor };
                lineSymbol.LineDecoration = lineDecoration;

                var lineElement = new LineElementClass();
                lineElement.Symbol = lineSymbol;

                element = (IElement)lineElement;
            }

            var mapGraphics = map as IGraphicsContainer;
            // A map that is not a graphics container is skipped without error.
            if (element != null && mapGraphics != null)
            {
                var elementProperties = element as IElementProperties3;
                if (elementProperties != null)
                    elementProperties.Name = elementUniqId;

                geometry.Project(map.SpatialReference);
                element.Geometry = geometry;
                mapGraphics.AddElement(element, 0);
            }
        }

        /// <summary>
        /// Return x and y offsets based on direction from middle point to endpoint
        /// </summary>
        /// <param name="polyline"></param>
        /// <param name="midPoint"></param>
        /// <param name="xOffset"></param>
        /// <param name="yOffset"></param>
        private static void getXYOffsets(IPolyline polyline, IPoint midPoint, out double xOffset, out double yOffset)
        {
            xOffset = 7.0;
            yOffset = 7.0;

            var deltaY = midPoint.Y - polyline.ToPoint.Y;
            var deltaX = midPoint.X - polyline.ToPoint.X;

            const double radiansToDegreeConversion = 180.0 / System.Math.PI;

            double radians = System.Math.Atan2(deltaY, deltaX);

            //Convert to degrees
            double bearing = radians * radiansToDegreeConversion;

            if ((bearing > 100 && bearing < 165) || (bearing > -80 && bearing < -15))
            {
                xOffset = 7.0;
                yOffset = 0.0;
            }

            if ((bearing >= -170 && bearing < -100) || (bearing > 10 && bearing < 100))
            {
                xOffset = -7.0;
                yOffset = 0.0;
            }
        }

        /// <summary>
        /// Add a layer represented by a .lyr file to a map
        /// </summary>
        private static void AddLayerToActiveView(this IActiveView activeView, string layerPathFile)
        {
            if (activeView == null || layerPathFile == null || !layerPathFile.EndsWith(".lyr"))
                return;

            var gxLayer = new GxLayerClass();
            (gxLayer as IGxFile).Path = layerPathFile;

            if (gxLayer.Layer != null)
            {
                var map = activeView.FocusMap;
                gxLayer.Layer.Visible = true;
                map.AddLayer(gxLayer.Layer);
            }
        }
    }
}
