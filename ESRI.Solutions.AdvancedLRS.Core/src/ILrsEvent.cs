using ESRI.ArcGIS.Geometry;


namespace ESRI.Solutions.AdvancedLRS.Core
{
    /// <summary>
    /// Defines line or point event read on startup of AdvancedLRS Arc Runtime
    /// </summary>
    public interface ILrsEvent
    {
        /// <summary>
        /// Gets or sets the name of the route that maps the relationships contained in the table
        /// </summary>.
        string RouteId { get; set; }

        /// <summary>
        /// Generate a Shape
        /// </summary>
        void GenerateShape(IPolyline routePolyline);
    }
}
