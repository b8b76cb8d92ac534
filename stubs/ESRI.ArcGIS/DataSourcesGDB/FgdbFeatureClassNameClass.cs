// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.DataSourcesGDB
{
    /// <summary>The name of a feature class in a file geodatabase.</summary>
    public class FgdbFeatureClassNameClass : ESRI.ArcGIS.Geodatabase.FeatureClassNameClass
    {
    }
}
