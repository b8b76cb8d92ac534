// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    public interface IGPValue
    {
        IGPValue Clone();
        IGPDataType DataType { get; }
        IGPMessage SetAsText(string text);
        void Empty();
        bool IsEmpty();
        string GetAsText();
    }
}
