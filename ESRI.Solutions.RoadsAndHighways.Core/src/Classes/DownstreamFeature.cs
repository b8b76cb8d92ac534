using ESRI.ArcGIS.Geometry;

namespace ESRI.Solutions.RoadsAndHighways.Core.Classes
{
    /// <summary>
    /// One connected piece of a route lying downstream of the split (to) point, in route order.
    /// </summary>
    public class DownstreamFeature
    {
        public DownstreamFeature(IPath shape)
        {
            Shape = shape;
        }

        public IPath Shape { get; private set; }

        /// <summary>
        /// The point where this piece starts: the split point itself for the piece that
        /// continues the route there, or the far side of a gap.
        /// </summary>
        public IPoint First
        {
            get { return Shape.FromPoint; }
        }
    }
}
