// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    public interface ISelectionSet2 : ISelectionSet
    {
        void Update(IQueryFilter QueryFilter, bool Recycling, out ICursor Cursor);
    }
}
