// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    /// <summary>The creatable fields collection (callers write both new Fields() and new FieldsClass()).</summary>
    public class FieldsClass : Fields
    {
    }
}
