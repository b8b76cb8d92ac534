/*
 * Declares three data holders derived from BaseGdbObject, each a bag of settable properties with
 * no logic of its own. Redline carries a shape, optional measures, route identifiers and an
 * effective date; EditLog carries one transaction's user, activity and route data;
 * CenterlineSequence links a roadway to a network and route over a date range.
 */
namespace ESRI.Solutions.AdvancedLRS.Core
{
    using System;

    using ESRI.ArcGIS.Geometry;
    using ESRI.ArcGIS.Geodatabase;

    using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
    using ESRI.Solutions.AdvancedLRS.Core.Logging;
    using ESRI.Solutions.AdvancedLRS.Core.Settings;
    using ESRI.Solutions.AdvancedLRS.Core.Workspace;
    using ESRI.Solutions.AdvancedLRS.Core.Utils;

    public class Redline : BaseGdbObject
    {
        public IGeometry Shape { get; set; }
        /// <summary>
        /// Nullable, so a redline may omit either measure, and the same holds for its date,
        /// activity type and network.
        /// </summary>
        public double? FromMeasure { get; set; }
        public double? ToMeasure { get; set; }
        public string RouteId { get; set; }
        public string RouteName { get; set; }
        public DateTime? EffectiveDate { get; set; }
        public int? ActivityType { get; set; }
        public int? NetworkId { get; set; }
    }

    public class EditLog : BaseGdbObject
    {
        public Guid TransactionId { get; set; }
        public DateTime TransactionDate { get; set; }
        public string UserName { get; set; }
        public ActivityTypes ActivityType { get; set; }
        public Guid? LrsId { get; set; }
        public int? NetworkId { get; set; }
        public string RouteId { get; set; }
        public string ToRouteId { get; set; }
        public DateTime? FromDate { get; set; }
        public DateTime? ToDate { get; set; }
        public RouteEditModel RouteEditModel { get; set; }
    }

    public class CenterlineSequence : BaseGdbObject
    {
        public CenterlineSequence() { }

        /// <summary>
        /// Throws ArgumentNullException for a null original. The copied values are nullable value
        /// types and immutable strings, so the copy shares no mutable state with the original
        /// beyond whatever the base constructor copies.
        /// </summary>
        public CenterlineSequence(CenterlineSequence original)
            : base(original)
        {
            if (original == null)
                throw new ArgumentNullException("original");

            RoadwayId = original.RoadwayId;
            NetworkId = original.NetworkId;
            RouteId = original.RouteId;
            FromDate = original.FromDate;
            ToDate = original.ToDate;
        }

        public Guid? RoadwayId { get; set; }
        public int? NetworkId { get; set; }
        public string RouteId { get; set; }
        public DateTime? FromDate { get; set; }
        public DateTime? ToDate { get; set; }
    }
}
