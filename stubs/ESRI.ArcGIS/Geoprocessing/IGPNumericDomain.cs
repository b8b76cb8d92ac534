// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geoprocessing
{
    public interface IGPNumericDomain
    {
        bool AllowEmpty { get; set; }
        double LowLimit { get; set; }
        bool LowLimitInclusive { get; set; }
        double HighLimit { get; }
        bool HighLimitInclusive { get; }
        void SetHighLimit(bool inclusive, double limit);
    }
}
