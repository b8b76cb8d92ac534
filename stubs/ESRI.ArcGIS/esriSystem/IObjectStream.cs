// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.esriSystem
{
    public interface IObjectStream
    {
        IStream Stream { get; set; }
        void SaveObject(object pUnk);
        object LoadObject(ref System.Guid riid, object pUnkOuter);
    }
}
