// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Catalog
{
    public interface IGxObjectContainer
    {
        IGxObject AddChild(IGxObject child);
        bool AreChildrenViewable { get; }
        IEnumGxObject Children { get; }
        void DeleteChild(IGxObject child);
        bool HasChildren { get; }
    }
}
