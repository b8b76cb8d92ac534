// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    public interface IGPDataType
    {
        IGPMessage ValidateValue(IGPValue value, IGPDomain domain);
        string Name { get; }
        string DisplayName { get; }
        IGPValue CreateValue(string text);
    }
}
