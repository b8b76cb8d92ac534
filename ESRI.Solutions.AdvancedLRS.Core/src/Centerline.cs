/*
 * A centerline record pairs a geometry with an optional roadway GUID. Its copy constructor takes
 * the base fields through BaseGdbObject, passes Shape through Clone, and throws
 * ArgumentNullException for a null source.
 */
using System;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core.Utils;

namespace ESRI.Solutions.AdvancedLRS.Core
{
    public class Centerline : BaseGdbObject
    {
        public IGeometry Shape { get; set; }
        public Guid? RoadwayId { get; set; }

        public Centerline()
        { }

        public Centerline(Centerline original)
            : base(original)
        {
            if (original == null)
            {
                throw new ArgumentNullException("original");
            }
            Shape = original.Shape.Clone();
            RoadwayId = original.RoadwayId;
        }
    }
}
