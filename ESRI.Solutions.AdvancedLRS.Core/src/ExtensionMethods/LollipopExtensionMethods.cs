using ESRI.ArcGIS.Geometry;

namespace ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods
{
    public static class LollipopExtensionMethods
    {
        /// <summary>
        /// Whether the polyline is a single-part lollipop (see LollipopUtils.IsSinglePartLollipop,
        /// which may add a vertex where the stick meets the ball); if so, gives its stem and its
        /// loop, whichever comes first, and whether the line starts on the loop.
        /// </summary>
        public static bool IsSinglePartLollipop(this IPolyline polyline, out IPolyline stem, out IPolyline loop, out bool startsFromLoop)
        {
            IPolyline first;
            IPolyline second;
            bool startsOnStick;
            bool isLollipop = LollipopUtils.IsSinglePartLollipop(polyline, out first, out second, out startsOnStick);

            startsFromLoop = isLollipop && !startsOnStick;
            stem = startsOnStick ? first : second;
            loop = startsOnStick ? second : first;
            return isLollipop;
        }
    }
}
