using System.Collections.Generic;
using ESRI.ArcGIS.Geodatabase;

namespace ESRI.Solutions.AdvancedLRS.Core
{
    /// <summary>
    /// Behavioral description of route(s) creation
    /// </summary>
    public class CreateRouteInfo : RouteEditActivityInfo
    {
        /// <summary>
        /// A new route has no events on it yet, so creating it never requires event changes and
        /// applying behavior does nothing.
        /// </summary>
        public override bool ShouldEventsBeModifed(IEnumerable<EventBehavior> eventBehaviors, EventTable lrsEvent)
        {
            return false;
        }

        public override void ApplyBehavior(IEnumerable<EventBehavior> eventBehaviors, EventTable lrsEvent, ITable eventTable, Lrs lrs, Network network, IFeatureClass networkFeatureClass, IProgressDialogObjects progressDialogObjects)
        {
            //Do not do anything. Route is new, and there are no associated events on it
        }
    }
}
