// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.esriSystem
{
    public interface IJSONArray
    {
        int Count { get; }
        void AddString(string value);
        void AddDouble(double value);
        void AddLong(int value);
        void AddBoolean(bool value);
        void AddNull();
        void AddJSONObject(IJSONObject value);
        void AddJSONArray(IJSONArray value);
        string ToJSONString(IPropertySet props);
    }
}
