namespace ESRI.Solutions.Transportation.DataValidation.UI.TempUtils
{
    /// <summary>
    /// One location translated onto a target route: the route of the source location, the target
    /// route, and either a single Measure (point) or a FromMeasure to ToMeasure range (line).
    /// </summary>
    internal class QryRouteInfo
    {
        public string LocationRouteId { get; set; }
        public string EventRouteId { get; set; }
        public double? Measure { get; set; }
        public double? FromMeasure { get; set; }
        public double? ToMeasure { get; set; }
    }
}
