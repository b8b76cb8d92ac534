// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geoprocessing
{
    /// <summary>The geoprocessing helpers as the parts declare them (<c>GPUtilities u = new GPUtilitiesClass()</c>).</summary>
    public interface GPUtilities : IGPUtilities2
    {
    }
}
