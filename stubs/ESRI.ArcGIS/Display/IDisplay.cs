// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Display
{
    public interface IDisplay
    {
        int hDC { get; }
        IDisplayTransformation DisplayTransformation { get; }
        void StartDrawing(int hDC, short cacheID);
        void FinishDrawing();
        void SetSymbol(ISymbol sym);
        void DrawPoint(ESRI.ArcGIS.Geometry.IGeometry Point);
        void DrawMultipoint(ESRI.ArcGIS.Geometry.IGeometry Multipoint);
        void DrawPolyline(ESRI.ArcGIS.Geometry.IGeometry Polyline);
        void DrawPolygon(ESRI.ArcGIS.Geometry.IGeometry Polygon);
        void DrawText(ESRI.ArcGIS.Geometry.IGeometry Geometry, string Text);
    }
}
