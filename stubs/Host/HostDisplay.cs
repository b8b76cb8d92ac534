// Stand-in for the host application (not the real program): the display of the map. Its
// transformation maps the pixels of the white map area to the map's extent (x to the right, y
// downwards); drawing calls draw nothing.
using System;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Geometry;

namespace Host
{
    public class HostDisplay : IAppDisplay, IDisplayTransformation
    {
        private readonly IActiveView _view;

        public HostDisplay(IActiveView view) { _view = view; }

        /// <summary>The size of the map area in pixels (the main window sets it).</summary>
        public Func<System.Drawing.Size> DeviceSize = () => new System.Drawing.Size(800, 600);
        public Func<int> WindowHandle = () => 0;

        public int hWnd { get { return WindowHandle(); } }
        public int hDC { get { return 0; } }
        public IDisplayTransformation DisplayTransformation { get { return this; } }
        public void StartDrawing(int hDC, short cacheID) { }
        public void FinishDrawing() { }
        public void SetSymbol(ISymbol sym) { }
        public void DrawPoint(IGeometry Point) { }
        public void DrawMultipoint(IGeometry Multipoint) { }
        public void DrawPolyline(IGeometry Polyline) { }
        public void DrawPolygon(IGeometry Polygon) { }
        public void DrawText(IGeometry Geometry, string Text) { }

        private double ScaleX { get { return _view.Extent.Width / Math.Max(1, DeviceSize().Width); } }
        private double ScaleY { get { return _view.Extent.Height / Math.Max(1, DeviceSize().Height); } }

        public IPoint ToMapPoint(int x, int y)
        {
            var extent = _view.Extent;
            var point = new PointClass();
            point.PutCoords(extent.XMin + x * ScaleX, extent.YMax - y * ScaleY);
            point.SpatialReference = _view.FocusMap.SpatialReference;
            return point;
        }

        public void FromMapPoint(IPoint mapPoint, out int x, out int y)
        {
            var extent = _view.Extent;
            x = (int)Math.Round((mapPoint.X - extent.XMin) / ScaleX);
            y = (int)Math.Round((extent.YMax - mapPoint.Y) / ScaleY);
        }

        /// <summary>With esriTransformToMap the pixel rectangle is written into the envelope, else the other way.</summary>
        public void TransformRect(IEnvelope mapRect, ref tagRECT deviceRect, int options)
        {
            if ((options & (int)esriDisplayTransformationEnum.esriTransformToMap) != 0)
            {
                var topLeft = ToMapPoint(deviceRect.left, deviceRect.top);
                var bottomRight = ToMapPoint(deviceRect.right, deviceRect.bottom);
                mapRect.PutCoords(topLeft.X, bottomRight.Y, bottomRight.X, topLeft.Y);
                return;
            }
            var lowerLeft = new PointClass();
            lowerLeft.PutCoords(mapRect.XMin, mapRect.YMin);
            var upperRight = new PointClass();
            upperRight.PutCoords(mapRect.XMax, mapRect.YMax);
            FromMapPoint(lowerLeft, out deviceRect.left, out deviceRect.bottom);
            FromMapPoint(upperRight, out deviceRect.right, out deviceRect.top);
        }
    }
}
