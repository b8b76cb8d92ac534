using System.Collections.Generic;
using ESRI.Solutions.RoadsAndHighways.Core.Classes;
using ESRI.Solutions.RoadsAndHighways.Core.Helpers;

namespace ESRI.Solutions.RoadsAndHighways.Core.ApplyStrategies
{
    /// <summary>
    /// Maps each activity key to its apply strategy. Each strategy is a single shared instance, so
    /// its fields carry state between calls.
    /// </summary>
    public static class ApplyStrategies
    {
       static ApplyStrategies()
        {
            // A duplicate key would throw in this static constructor and make the type unusable.
            ApplyStrategiesDic = new Dictionary<int, ITransCoreApply>();

            ApplyStrategiesDic.Add(1, new CreateNewRoadApply());
            ApplyStrategiesDic.Add(5, new ExtendRoutesApply());
            ApplyStrategiesDic.Add(3, new ReverseRouteApply());
            ApplyStrategiesDic.Add(4, new RetireRouteApply());
            ApplyStrategiesDic.Add(7, new RealignRouteApply());
            ApplyStrategiesDic.Add(6, new ReassignRouteApply());
        }

        /// <summary>
        /// Get key value pair of all known apply activity names
        /// </summary>
        /// <returns></returns>
        public static Dictionary<int, string> GetActivityNames()
        {
            var activityNames = new Dictionary<int, string>();

            foreach (KeyValuePair<int, ITransCoreApply> entry in ApplyStrategiesDic)
            {
                // Entries are listed in whatever order the dictionary returns them.
                activityNames.Add(entry.Key, entry.Value.Name);
            }

            return activityNames;
        }

        /// <summary>
        /// Get the implementation of Do Apply based on the activity key value of calling code
        /// </summary>
        /// <param name="activityKey"></param>
        /// <param name="highwaysToolsShared"> </param>
        /// <param name="activityDataObject"> </param>
        /// <returns></returns>
        public static EnumTransCoreApplyReturnValues DoAlgorithm(int activityKey, IHighwaysToolsShared highwaysToolsShared, ActivityDataObject activityDataObject)
        {
            // An unknown activity key throws KeyNotFoundException.
            var doApply = ApplyStrategiesDic[activityKey];

            return doApply.DoApply(highwaysToolsShared, activityDataObject);
        }

        private static readonly Dictionary<int, ITransCoreApply > ApplyStrategiesDic;
    }
}
