using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core;

namespace ESRI.Solutions.Transportation.DataValidation.UI.Controllers
{
    /// <summary>
    /// An event feature class (or route event source) with the LRS it is registered in: the LRS,
    /// the event's parent network, its event registration, and the filter of the layer it came
    /// from (null when unfiltered).
    /// </summary>
    public class EventFeatureClassLrsProperties
    {
        public IFeatureClass FeatureClass { get; set; }
        public Lrs Lrs { get; set; }
        public Network ParentNetwork { get; set; }
        public EventTable EventTable { get; set; }
        public IQueryFilter QueryFilter { get; set; }
    }
}
