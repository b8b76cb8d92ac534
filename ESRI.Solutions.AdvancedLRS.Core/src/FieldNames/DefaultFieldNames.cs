/*
 * Default field names for LRS tables and feature classes, held as string constants. Because they
 * are const, their values are copied into calling assemblies at compile time. A change here
 * reaches those assemblies only after they are rebuilt.
 */
namespace ESRI.Solutions.AdvancedLRS.Core.FieldNames
{
    /// <summary>
    /// Defines default field names for various Locationing Referencing table or feature classes.
    /// </summary>
    public static class DefaultFieldNames
    {
        public const string ObjectId = "ObjectId";
        public const string Measure = "Measure";
        public const string FromDate = "FromDate";
        public const string ToDate = "ToDate";
        public const string LrsId = "LrsId";
        public const string NetworkId = "NetworkId";
        public const string RouteId = "RouteId";
        public const string ToRouteId = "ToRouteId";
        /// <summary>
        /// The constant is named RoadwayId, but the field name it holds is CenterlineId, so search
        /// by the value when tracing uses.
        /// </summary>
        public const string RoadwayId = "CenterlineId";
        public const string FromMeasure = "FromMeasure";
        public const string ToMeasure = "ToMeasure";
        public const string EffectiveDate = "EffectiveDate";
        public const string RouteName = "RouteName";
        public const string ActivityType = "ActivityType";
        public const string LineId = "LineId";
        public const string LineName = "LineName";
        public const string LineOrder = "LineOrder";
        public const string EventId = "EventId";
        /// <summary>
        /// The stored field name is the shortened LocError.
        /// </summary>
        public const string LocationError = "LocError";
        public const string Station = "Station";
        public const string BackStation = "BackStation";
        public const string StationDirection = "StationDirection";
        public const string DerivedRouteId = "DerivedRouteId";
        public const string DerivedRouteName = "DerivedRouteName";
        public const string DerivedMeasure = "DerivedMeasure";
        public const string DerivedFromMeasure = "DerivedFromMeasure";
        public const string DerivedToMeasure = "DerivedToMeasure";
    }
}
