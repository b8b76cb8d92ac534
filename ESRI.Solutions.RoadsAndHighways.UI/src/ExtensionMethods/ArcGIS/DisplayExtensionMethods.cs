using System.Collections.Generic;
using System.Drawing;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.RoadsAndHighways.UI.Utils;

namespace ESRI.Solutions.RoadsAndHighways.UI.ExtensionMethods.ArcGIS
{
    /// <summary>
    /// Drawing helpers for the map view and its colors.
    /// </summary>
    public static class DisplayExtensionMethods
    {
        /// <summary>
        /// The host color for a .NET color; see ArcObjectsColor.CreateArcObjectsColor.
        /// </summary>
        public static IRgbColor CreateArcObjectsColor(this Color color)
        {
            return ArcObjectsColor.CreateArcObjectsColor(color);
        }

        /// <summary>
        /// Draws the number of each centerline (1, 2, ... in list order) at the middle of its
        /// shape straight onto the screen, so the numbers stay visible after every redraw.
        /// Centerlines whose shape is empty once projected to the map are skipped and not
        /// counted, as when their graphics are added.
        /// </summary>
        public static void ExtMethodDrawTextGraphics(this IActiveView view, List<Centerline> centerlines)
        {
            if (view == null || view.ScreenDisplay == null || centerlines == null || centerlines.Count == 0)
                return;

            IScreenDisplay display = view.ScreenDisplay;
            var textSymbol = new TextSymbolClass { Size = 12.0 };
            display.StartDrawing(display.hDC, (short)esriScreenCache.esriNoScreenCache);
            try
            {
                display.SetSymbol(textSymbol);
                int number = 0;
                foreach (var centerline in centerlines)
                {
                    var clone = centerline.Shape as ESRI.ArcGIS.esriSystem.IClone;
                    var shape = clone == null ? null : clone.Clone() as IPolyline;
                    if (shape == null)
                        continue;
                    if (view.FocusMap != null && view.FocusMap.SpatialReference != null)
                        shape.Project(view.FocusMap.SpatialReference);
                    if (shape.IsEmpty)
                        continue;

                    number++;
                    IPoint middle = new PointClass();
                    shape.QueryPoint(esriSegmentExtension.esriNoExtension, 0.5, true, middle);
                    display.DrawText(middle, number.ToString());
                }
            }
            finally
            {
                display.FinishDrawing();
            }
        }
    }
}
