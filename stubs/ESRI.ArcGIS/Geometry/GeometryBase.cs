// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.esriSystem;

namespace ESRI.ArcGIS.Geometry
{
    /// <summary>What every geometry of the stand-in shares: its spatial reference and copying.</summary>
    public abstract class GeometryBase : IGeometry, IClone
    {
        public abstract esriGeometryType GeometryType { get; }
        public abstract bool IsEmpty { get; }
        public ISpatialReference SpatialReference { get; set; }
        public abstract void SetEmpty();

        /// <summary>A deep copy: the copy shares no points with this geometry.</summary>
        public abstract IClone Clone();
    }
}
