// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.ADF.CATIDs
{
    /// <summary>The host's "LayerPropertyPages" component category.</summary>
    public static class LayerPropertyPages
    {
        public static void Register(string regKey)
        {
            ComponentCategories.Add("LayerPropertyPages", regKey);
        }

        public static void Unregister(string regKey)
        {
            ComponentCategories.Remove("LayerPropertyPages", regKey);
        }
    }
}
