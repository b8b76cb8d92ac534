// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.esriSystem
{
    public interface IPropertySet
    {
        int Count { get; }
        object GetProperty(string Name);
        void SetProperty(string Name, object Value);
        void GetProperties(object names, out object values);
        void GetAllProperties(out object names, out object values);
        void RemoveProperty(string Name);
        bool IsEqual(IPropertySet PropertySet);
    }
}
