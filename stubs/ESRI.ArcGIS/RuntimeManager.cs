// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS
{
    /// <summary>The runtime the program is bound to; here, the stand-in itself.</summary>
    public static class RuntimeManager
    {
        public static RuntimeInfo ActiveRuntime { get; set; } = new RuntimeInfo { Version = "10.8", Path = System.AppDomain.CurrentDomain.BaseDirectory, Product = ProductCode.Desktop };

        public static bool Bind(ProductCode product)
        {
            ActiveRuntime.Product = product;
            return true;
        }
    }
}
