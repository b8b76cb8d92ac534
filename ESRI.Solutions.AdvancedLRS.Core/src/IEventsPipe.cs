using System.Collections.Generic;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geometry;

namespace ESRI.Solutions.AdvancedLRS.Core
{
    /// <summary>
    /// The two GenerateShapes overloads differ in input. One looks up each event's route shape by
    /// route id in a dictionary, and the other uses one polyline for every event.
    /// </summary>
    public interface IEventsPipe
    {

        void SnapToRoute(List<OverlappedPortion> overlapPortions, double fromM, double toM);

        /// <summary>
        /// Generate Shapes for Events provided a lookup of route shapes keyed by Route Id
        /// </summary>
        /// <param name="routeShapes">Generate the Shapes for the Event collection</param>
        /// <remarks>void</remarks>
        void GenerateShapes(IDictionary<string, IPolyline> routeShapes);
        
        /// <summary>
        /// Generate Shapes for Events provided a single Polyline
        /// </summary>
        /// <param name="routeShape">Generate the Shapes for the Event</param>
        /// <remarks>void</remarks>
        void GenerateShapes(IPolyline routeShape);
    }
}
