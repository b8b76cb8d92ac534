using System.Collections.Generic;
using System.Xml.Serialization;
using ESRI.ArcGIS.Geodatabase;

namespace ESRI.Solutions.AdvancedLRS.Core
{
    /// <summary>
    /// Add route information
    /// </summary>
    public class LoadRouteInfo : RouteEditActivityInfo
    {
        /// <summary>
        /// Each loaded route id is written as its own repeated LoadedRouteId element.
        /// </summary>
        [XmlElement(ElementName = "LoadedRouteId")]
        public List<string> RouteIds { get; set; }

        /// <summary>
        /// Check should events be modified
        /// </summary>
        /// <param name="eventBehaviors">List with event behaviors</param>
        /// <param name="lrsEvent">Event featute class definition</param>
        /// <returns>Should events be modified</returns>
        public override bool ShouldEventsBeModifed(IEnumerable<EventBehavior> eventBehaviors, EventTable lrsEvent)
        {
            // Loading routes never changes events, so ApplyBehavior has nothing to do.
            return false;
        }

        /// <summary>
        /// Apply behaviors
        /// </summary>
        /// <param name="eventBehaviors">List of  behaviors</param>
        /// <param name="lrsEvent">Event featute class definition</param>
        /// <param name="eventTable">Event object table</param>
        /// <param name="lrs">Linear Referencing System</param>
        /// <param name="network">Network</param>
        /// <param name="networkFeatureClass">Network polylines feature class</param>
        /// <param name="progressDialogObjects">Progress dialog info</param>
        public override void ApplyBehavior(IEnumerable<EventBehavior> eventBehaviors, EventTable lrsEvent, ITable eventTable,
                                            Lrs lrs, Network network, IFeatureClass networkFeatureClass, IProgressDialogObjects progressDialogObjects)
        {
            //empty
        }
    }
}
